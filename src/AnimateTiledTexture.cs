using UnityEngine;
using System.Collections;

/// <summary>
/// Plays a chain of tiled textures (indices 0 to 4) by stepping the texture offset, then switches
/// to hovering. State goes STATE_NONE, then STATE_ANIMATING, then STATE_HOVERING.
/// </summary>
class AnimateTiledTexture : MonoBehaviour
{
	private const int STATE_NONE = 0;
	private const int STATE_ANIMATING = 1;
	private const int STATE_HOVERING = 2;
	
	private GameMaster gameMaster;
	private TitleMaster titleMaster;
	private int xpos = 0;
	private int ypos = 0;
	private float xstep;
	private float ystep;
	
	public int xdim = 4;
	public int ydim = 6;

	public Texture[] animTextures;
	public Texture[] paletteTextures;

	public int currentTexture;
	public int currentState;
	
	public Shader unlitTransparent;
	public Shader tintedTransparent;
	
	private int currentPalette;
	
	private float absolutePositionY;
	public float hoverHeight;
	public float hoverSpeed;
	private float hoverAngle;

	public float framesPerSecond = 30.0f;
	public int index;

	// Called initially.
	void Start()
	{
		absolutePositionY = transform.position.y;
		hoverAngle = 0;
		currentTexture = 0;
		// Last cell of the default 4x6 grid (4 * 6 - 1 = 23), so Start shows the first frame.
		index = 23;
		gameMaster = GameObject.Find("GameMaster").GetComponent<GameMaster>();
		titleMaster = GameObject.Find("TitleMaster").GetComponent<TitleMaster>();
		currentPalette = gameMaster.currentPalette;
		// Slot 4 holds the final logo for the current palette and has to be filled before the
		// chain reaches texture 4.
		animTextures[4] = paletteTextures[currentPalette];
		unlitTransparent = Shader.Find("Unlit/Transparent");
		tintedTransparent = Shader.Find("Custom/OverlayBlend");
		SetTexSize();
		SetAnimationOffset();
	}
	
	public void ResizeForNewLogo()
	{
		transform.localScale = new Vector3(26.8f, 18.5f, 0);
		transform.Translate(new Vector3(-0.2f, -1.0f, 0));
		// Keeps the hover baseline in step with the translate, or hovering would snap the logo
		// back up one unit.
		absolutePositionY += -1.0f;
	}
	
	public void SetTexSize()
	{
		if (currentTexture == 2)
		{
			xdim = 3;
			ydim = 4;
			// Only texture 2 uses a 3x4 grid and the tinted shader. Textures 0 and 1 keep the
			// default 4x6 grid.
			renderer.material.shader = tintedTransparent;
			renderer.material.SetColor("_Color", gameMaster.gameColor_Green);
		}
		else
		{
			renderer.material.shader = unlitTransparent;
		}
		if (currentTexture > 2)
		{
			// Each call with a texture above 2 halves the rate again, so 30 fps becomes 15 and
			// then 7.5 along the chain.
			framesPerSecond = framesPerSecond / 2;
			xdim = 1;
			ydim = 1;
		}
		Vector2 texSize = new Vector2( 1.0f / xdim, 1.0f / ydim);
        renderer.sharedMaterial.SetTextureScale("_MainTex", texSize);
		renderer.sharedMaterial.SetTexture("_MainTex", animTextures[currentTexture]);
		xstep = 1.0f / xdim;
		ystep = 1.0f / ydim;
		xpos = 0;
		ypos = 0;
	}

	public void AnimateTitle()
	{
		SetTexSize();
		index = xdim * ydim - 1;
		StartCoroutine(UpdateTiling());
	}

	public void SetAnimationOffset() 
	{
		// Index counts down across the grid. With 4x6, index 23 gives column 0, row 5 (offset 0,
		// 5/6), and index 0 gives column 3, row 0.
		xpos = xdim - (index / ydim) - 1;
		ypos = index % ydim;
		// Index ends at -1 after frame 0, which ends the UpdateTiling loop.
		--index;
		Vector2 textureOffset = new Vector2( xpos * xstep, ypos * ystep);
        renderer.sharedMaterial.SetTextureOffset("_MainTex", textureOffset);
	}


    IEnumerator UpdateTiling() 
	{
    	while(index >= 0)
		{
			SetAnimationOffset();
    		yield return new WaitForSeconds(1.0f / framesPerSecond);
		}
		// Each finished texture starts the next one. The move to texture 3 also resizes the quad
		// and brings the stars back, and this happens once.
		if (currentTexture < 4)
		{
			++currentTexture;
			AnimateTitle();
			if (currentTexture == 3)
			{
				ResizeForNewLogo();
				titleMaster.ShowStars();
			}
		}
	}

    void Update()
	{
		//  Finish up the title logo and stop animating.
		if (currentTexture > 3 && index <= 0 && currentState == STATE_ANIMATING)
		{
			// Texture 4 is a 1x1 grid, so its index drops below zero right away and hovering
			// starts as soon as it is shown.
			currentState = STATE_HOVERING;
			//  Nullify the loaded textures so they don't linger
			for (var i = 0; i < animTextures.Length; ++i)
			{
				// Slot 4 is null after this, and a palette change fills it again further down.
				animTextures[i] = null;
			}
			//  Unload any extra assets
			Resources.UnloadUnusedAssets();
			//  Recolor the view "button" to make things more clear
			gameObject.renderer.material.color = Color.green;
			if (gameMaster.playSounds)
			titleMaster.soundSwitch.Play();
		}
		//  Kick off the title animation if user is in the correct state (not busy).
		else if (titleMaster.currentScreen == 0 && !titleMaster.currentlyMoving && currentState == STATE_NONE)
		{
			currentState = STATE_ANIMATING;
			titleMaster.HideStars();
			AnimateTitle();
		}
		//  If the user is moving to or is in the control panel, reset the view button and animation
		if (titleMaster.currentScreen == 2 || titleMaster.currentScreen == 3 || titleMaster.currentScreen == 1)
		{
			// Only runs when not already hovering, so the reset and resize happen once.
			if (currentState != STATE_HOVERING)
			{
				//  Reset animation
				index = 1;
				currentPalette = gameMaster.currentPalette;
				currentTexture = 4;
				renderer.sharedMaterial.SetTexture("_MainTex", animTextures[currentTexture]);
				SetTexSize();
				SetAnimationOffset();
				ResizeForNewLogo();
				//  Set up the hovering
				currentState = STATE_HOVERING;
				titleMaster.ShowStars();
			}
		}
		//  If the user is clicking things already and elements are in place, update the hover position
		//  and its color (if any)
		if (currentState == STATE_HOVERING)
		{
			hoverAngle += Time.deltaTime * hoverSpeed;

			// The logo swings by up to hoverHeight above and below the baseline.
			float offsetY = absolutePositionY + Mathf.Sin(hoverAngle) * hoverHeight;
			transform.position = new Vector3(transform.position.x, offsetY, transform.position.z);

			//  Ensure the color of the hover is correct all the time, updating when it changes
			if (currentPalette != gameMaster.currentPalette)
			{
				currentPalette = gameMaster.currentPalette;
				animTextures[4] = paletteTextures[currentPalette];
				currentTexture = 4;
				renderer.sharedMaterial.SetTexture("_MainTex", animTextures[currentTexture]);
			}
		}
	}
}
