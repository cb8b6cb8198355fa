/*
 * Moves one background particle at a fixed velocity, spinning it and wrapping it to the opposite
 * side when it goes more than 2 units past the view. Its sprite and colour come from GameMaster's
 * palette and snowflake mode, and are reloaded when the palette index changes. colorTimer is
 * public; when a positive value counts down past zero, the sprite returns to the palette red.
 */
using UnityEngine;

public class TitleScreenStar : MonoBehaviour {
	public float ySpeed;
	public float xSpeed;
	protected float screenHalfX;
	protected float screenHalfY;
	
	private GameMaster gameMaster;
	
	private int currentPalette;
	public float colorTimer;
	
	public int snowflakeModifier;
	public Sprite[] spriteSheet;
	public SpriteRenderer spriteRenderer;
	private float rotateRate;
	
	void Start() {
		spriteRenderer = renderer as SpriteRenderer;
		gameMaster = GameObject.Find("GameMaster").GetComponent<GameMaster>();
		LoadTextures();
		
		screenHalfY = Camera.main.orthographicSize;
		// Half-width from half-height: orthographic size 5 at aspect 16/9 gives 5 / (9/16), about
		// 8.89.
		screenHalfX = screenHalfY / (1.0f/Camera.main.aspect);
		
		rotateRate = 1.6f;
	}
	
	/// <summary>
	/// Snowflake mode halves the spin and picks one of four snowflake frames, since the integer
	/// Random.Range excludes 4.
	/// </summary>
	void LoadTextures() {
		rotateRate = 1.6f;
		snowflakeModifier = 0;
		spriteSheet = Resources.LoadAll<Sprite>("particle-spritesheet");
		if (gameMaster.snowflakeMode) {
			rotateRate = 0.8f;
			snowflakeModifier = Random.Range(0,4);
			spriteSheet = Resources.LoadAll<Sprite>("snowflake-spritesheet");		
		}
		currentPalette = gameMaster.currentPalette;
		spriteRenderer.sprite = spriteSheet[0 + snowflakeModifier];
		spriteRenderer.color = gameMaster.gameColor_Red;
	}
	
	/// <summary>
	/// Mirrors the position through zero on the axis that left the view. Vertically only the bottom
	/// edge is checked: a particle at y -7.5 with half-height 5 reappears at 7.5.
	/// </summary>
	void Edge_WildLoop() {
		if (transform.position.y < -(screenHalfY + 2)) {
			float newY = -transform.position.y;
			transform.position = new Vector3(transform.position.x,newY,0);
		}
		if ((transform.position.x < -(screenHalfX + 2)) || (transform.position.x > (screenHalfX + 2))) {
			float newX = -transform.position.x;
			transform.position = new Vector3(newX,transform.position.y,0);
		}
	}
	
	void Update() {
		float newXPos = transform.position.x + (xSpeed * Time.deltaTime);
		float newYPos = transform.position.y + (ySpeed * Time.deltaTime);
		transform.position = new Vector3(newXPos, newYPos, 0);
		Edge_WildLoop();
		
		// Spins at 144 degrees per second, or 72 in snowflake mode.
		gameObject.transform.Rotate(new Vector3(0,0,-90 * rotateRate * Time.deltaTime));
		
		if (currentPalette != gameMaster.currentPalette) {
			LoadTextures();
		}
		
		if (colorTimer > 0) {
			colorTimer -= Time.deltaTime;
			if (colorTimer <= 0) {
				spriteRenderer.color = gameMaster.gameColor_Red;
			}
		}
	}
}
