using UnityEngine;

/// <summary>
/// An orb that grows in, takes part in colour switches, pulses white, and shrinks away when
/// collected or when the player dies.
/// </summary>
public class BaseEnemy : MonoBehaviour 
{
	private const int SHRINKING = -1;
	private const int GROWING = 1;
	public Circler[] followers;
	public int currentColor;
	private int startColor;
	private float colorPulseTimer;
	private float colorPulseRate;
	private float rotateRate;
	public bool isCollected = false;
	public bool isMereTarget = false;
	public float absolutePositionX = 0;
	public float absolutePositionY = 0;
	protected LevelMaster levelMaster;
	private GameMaster gameMaster;
	public Player player;
	
	private bool firstFrame;
	public float xSpeed = 0;
	public float ySpeed = 0;
	protected float xOffset;
	protected float yOffset;
	protected float zPos;
	
	private float newPositionX;
	private float newPositionY;
	private Transform myTransform;
	private GameObject myGameObject;
	
	//  Utilized to set the sprites for the newly instantiated object.
	public Sprite[] spriteSheet;
	private SpriteRenderer spriteRenderer;
	
	//  Utilized to implement snowflake mode.
	private int  snowflakeModifier;
	
	private float forgivenessFactor = 0.25f;
	private int shrinkingOrGrowing;
	private Vector3 shrinkFactor = new Vector3(4,4,0);
	private Vector3 fullSize;
	
	private AudioSource soundCollect;
	
	//  Called when the script is loaded.
	void Awake()
	{
		spriteRenderer = renderer as SpriteRenderer;
		followers = new Circler[0];
	}
	
	//  Called stricly to initialize orbs in the correct color.
	public virtual void Start()
	{
		gameMaster = GameObject.Find("GameMaster").GetComponent<GameMaster>();
		player = GameObject.Find("Player").GetComponent<Player>();
		levelMaster = GameObject.Find("LevelMaster").GetComponent<LevelMaster>();
		myTransform = transform;
		myGameObject = gameObject;
		myGameObject.renderer.enabled = false;
		firstFrame = true;
		shrinkingOrGrowing = GROWING;
		fullSize = myTransform.localScale;
		// Starts at 10% of full size. Growing adds 3 * fullSize per second, so it reaches full
		// size in about 0.3 s.
		myTransform.localScale -= myTransform.localScale * 0.9f;
		myGameObject.layer = 8;
		LoadTextures();
		soundCollect = GetComponent<AudioSource>();
		soundCollect.volume = 0.4f;
		// Subscribes to a static event. GetCollected removes the handler again.
		LevelMaster.onSwitchColors += new LevelMaster.SwitchEventHandler(SwitchColorsPerLevelMaster);
		// Store the objects' current x,y, and z positions as "absolute" values to preserve them from being mangled by adding offsets
		absolutePositionX = myTransform.position.x - xOffset;
		absolutePositionY = myTransform.position.y - yOffset;
		
		//  Blue orbs do not exist.
		if (currentColor == 3)
		{
			currentColor = 1;
		}
		startColor = currentColor;
		
		// Get the safe zone around the object
		SphereCollider colliderObj = (SphereCollider)GetComponent(typeof (SphereCollider));
		//  Make downed enemies easier to pick up
		if (currentColor < 2)
		{
			// In world units this is 0.25 smaller than the sprite. For example, with fullSize.x =
			// 2 the local radius is 0.375, so the world radius is 0.75 instead of 1.0.
			colliderObj.radius = 0.5f - forgivenessFactor / fullSize.x;
			zPos = 0f;
		}
		//  Make upped enemies harder to avoid
		else
		{
			zPos = 0.0001f;
		}
		SetColor();
		newPositionX = 0.0f;
		newPositionY = 0.0f;
		colorPulseRate = 0.0f;
		rotateRate = 1.6f;
		//  Snowflakes rotate more slowly
		if (gameMaster.snowflakeMode)
		{
			rotateRate = 0.8f;
		}
		//  Yay audio
		audio.clip = (AudioClip) Resources.Load("collect");
		soundCollect.pitch = levelMaster.particleAudioPitch;
		//  Keep track of this particle for level statistics
		if (!isMereTarget)
		{
			//  Increase the number of particles based on color
			levelMaster.IncreaseParticleCount(startColor);
		}
		//  If it's a "mere target", just pretend it exists until collected.
		else
		{
			spriteRenderer.enabled = false;
			isCollected = true;
		}
	}
	
	//  Redraws the "mere target" indicator, the beacon.
	void OnDrawGizmos() 
	{
		if (isMereTarget)
		{
			Gizmos.DrawWireCube(transform.position, new Vector3(1, 1, 1));
		}
		else
		{
		  switch(currentColor)
		  {
		    case 0:
		      Gizmos.color = Color.red;
			  break;
		    case 1:
		      Gizmos.color = Color.yellow;
			  break;
		    case 2:
		      Gizmos.color = Color.green;
			  break;
		  }
		  Gizmos.DrawSphere(transform.position, transform.localScale.x / 2f);
		  
		}
	}
	
	//  Called by any circlers who are targeting this object (or parent of the object).
	//  Puts them in an array that can then be modified slightly for immediate response from followers.
	public void ReceiveNewFollower(GameObject followerObject)
	{
		if (followerObject.GetComponent<Circler>())
		{
			// Grows the array by one per follower. Duplicates are not checked.
			int currentFollowers = followers.Length + 1;
			System.Array.Resize(ref followers, currentFollowers);
			followers[followers.Length - 1] = followerObject.GetComponent<Circler>();
		}
	}
	
	//  Set up snowflake-mode where applicable.
	private void LoadTextures()
	{
		snowflakeModifier = 0;
		spriteSheet = Resources.LoadAll<Sprite>("particle-spritesheet");
		if ( gameMaster.snowflakeMode )
		{
			// The integer overload excludes the maximum, so one of the first four sprites is
			// chosen.
			snowflakeModifier = Random.Range(0, 4);
			spriteSheet = Resources.LoadAll<Sprite>("snowflake-spritesheet");
		}
	}
	
	//  The event handler used when the colors switch (on keystroke down).
	private void SwitchColorsPerLevelMaster()
	{
		ChangeColor();
		// Shows white for 0.1 s. FixedUpdate then calls SetColor to restore the tint.
		colorPulseTimer = 0.1f;
		spriteRenderer.sprite = spriteSheet[snowflakeModifier];
		spriteRenderer.color = Color.white;
	}
	
	//  Adds the speed to the position by percentage of time, so as to
	//  make sure the orbs move at the correct speed on different systems.
	public virtual void Move()
	{
		absolutePositionX += xSpeed * Time.deltaTime;
		absolutePositionY += ySpeed * Time.deltaTime;
		myTransform.position = new Vector3(absolutePositionX + xOffset, absolutePositionY + yOffset, zPos);
	}
	
	public virtual void ChangeColor()
	{
		// Counts up without wrapping here. SetColor only tints values 0 to 2.
		currentColor++;
		SetColor();
	}
	
	//  Called by the player to indicate impending death.
	//  Also plays a sweet ol' sound effect.
	//  Update all listeners.
	public void GetCollected()
	{
		isCollected = true;
		// Removing with a new delegate works because delegates compare by target and method.
		// Collected orbs stop switching colour.
		LevelMaster.onSwitchColors -= new LevelMaster.SwitchEventHandler(SwitchColorsPerLevelMaster);
		// Uses startColor so the decrease matches the increase made in Start, even if the colour
		// has changed since.
		levelMaster.DecreaseParticleCount(startColor);
		audio.pitch = levelMaster.particleAudioPitch;
		if (gameMaster.playSounds)
		{
		  audio.Play();
		}
		spriteRenderer.color = Color.white;
		shrinkingOrGrowing = SHRINKING;
	}
	
	//  Uses the integer color value to set the sprite to the correct color.
	public virtual void SetColor()
	{
		spriteRenderer.sprite = spriteSheet[snowflakeModifier];
		if (currentColor == 0) 
		{
			spriteRenderer.color = gameMaster.gameColor_Red;
		}
		if (currentColor == 1) 
		{
			spriteRenderer.color = gameMaster.gameColor_Yellow;
		}
		if 	(currentColor == 2)
		{
			spriteRenderer.color = gameMaster.gameColor_Green;
		}
		//  Make upped enemies harder to avoid
		if (currentColor == 2)
		{
			SphereCollider colliderObj = (SphereCollider)GetComponent(typeof (SphereCollider));
			colliderObj.radius = 0.5f + forgivenessFactor / fullSize.x;
			zPos = 0.0001f;
		}
	}
	
	//  FixedUpdate is called every Unity physics update.
	public virtual void FixedUpdate()
	{
		//  Don't do anything while the game is paused.
		if (!levelMaster.gamePaused)
		{
			//  The category includes any standard (non-circler) objects.
			Move();
			//  Rapidly flicker the enemies for the switch-colors pulse.
			if ( !isCollected && colorPulseTimer >= 0 )
			{
			  // The timer counts down once. When it first drops below zero, SetColor runs a single
			  // time and the timer then stays negative.
			  colorPulseTimer -= Time.deltaTime;
			  if ( colorPulseTimer < 0 )
			  {
			    SetColor();
			  }
			}
			//  Check to see if the player is dead (and hence, the particles no longer need to be displayed) 
			if (player.dead && spriteRenderer.enabled && shrinkingOrGrowing != SHRINKING)
			{
				// Shrinks at twice the current scale per second, so the orb is gone in about half
				// a second. A collected orb uses the default (4,4,0) instead.
				shrinkFactor = myTransform.localScale * 2;
				currentColor = 0;
				SetColor();
				shrinkingOrGrowing = SHRINKING;
			}
			//  Collected, shrink it up.
			if (shrinkingOrGrowing == SHRINKING)
			{
				myTransform.localScale -= shrinkFactor * Time.deltaTime;
				if (myTransform.localScale.x < 0.1){
					spriteRenderer.enabled = false;
					// 0 means neither growing nor shrinking, which stops the scale from being
					// changed further.
					shrinkingOrGrowing = 0;
				}
			}
			//  Created, expand it out.
			if (shrinkingOrGrowing == GROWING)
			{
				myTransform.localScale += fullSize * Time.deltaTime * 3;
				if (myTransform.localScale.x > fullSize.x) 
				{
					shrinkingOrGrowing = 0;
					// Clamps the overshoot from the last growth step.
					myTransform.localScale = fullSize;
				}
			}
			//  Rotate objects slightly for tactile response.
			if (myGameObject.renderer.enabled)
			{
				myGameObject.transform.Rotate(new Vector3(0, 0, -90 * rotateRate * Time.deltaTime));
			}
			
			//  Circlers-specific updates.
			if (followers.Length > 0)
			{
				// Followers step right after this orb moves, so they circle its updated position.
				for (var i = 0; i < followers.Length; ++i)
				{
					followers[i].CirclerUpdate();
				}
			}
			//  Don't show right away - that looks strange as it creates off-center circlers.
			if (firstFrame)
			{
				if (!isMereTarget)
				{
					// Showing the orb waits one step so circlers are already in position.
					myGameObject.renderer.enabled = true;
				}
				firstFrame = false;
			}
		}
	}
}
