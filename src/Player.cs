using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Player piece: follows mouse or single touch, keeping the grab offset, clamped to the screen
/// half-extents, and dies on touching any enemy whose currentColor is not 2.
/// </summary>
public class Player : MonoBehaviour {

	protected float screenHalfX;
	protected float screenHalfY;
	public float lastX;
	public float lastY;
	public int lastTouchCount;
	public bool invincible;
	public bool dead;
	private float rSpeed = 300f;
	
	
	private int highestTouchID;
	private LevelMaster levelMaster;
	private GameMaster gameMaster;
	private GameObject playerMesh; //Keeps track of the graphical mesh for the player
	
	public float distanceTraveled;
	public float maxTouchDistanceFromPlayer;
	public bool dragAnywhereEnabled;
	private Vector3 dragAnywherePosition;
	private bool dragAnywhereDragging;
	private bool hasPlayerLiftedFingerSinceLevelStart;
	
	private bool growing;
	
	
	void Start () {
		growing = true;
		// Starts at zero scale; Update grows it to 2 at 7 units per second while growing is set.
		transform.localScale = new Vector3(0, 0, 0);
		gameObject.layer = 9;
		levelMaster = GameObject.Find("LevelMaster").GetComponent<LevelMaster>();
		gameMaster = GameObject.Find("GameMaster").GetComponent<GameMaster>();
		screenHalfX = levelMaster.screenHalfX;
		screenHalfY = levelMaster.screenHalfY;
		playerMesh = GameObject.Find("PlayerMesh");
		lastX = transform.position.x;
		lastY = transform.position.y;
		audio.volume = .2f;
		// A finger already down when the level loads does not count toward distanceTraveled until
		// all touches have been lifted once.
		if(Input.touchCount == 0)
		{
			hasPlayerLiftedFingerSinceLevelStart = true;
		}
		else
		{
			hasPlayerLiftedFingerSinceLevelStart = false;
		}
		maxTouchDistanceFromPlayer = 0;
	}
	
	/// <summary>
	/// Moves the player by the pointer's change scaled by touchSensitivity, keeping the offset
	/// between pointer and player from the previous frame.
	/// </summary>
	void DragPlayer()
	{
		// lastX/lastY hold the pre-move position; CheckMissedCollision raycasts back toward it.
		lastX = transform.position.x;
		lastY = transform.position.y;
		
		Vector3 desiredPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition) - dragAnywherePosition;
		
		
		Vector3 targetOffset = desiredPosition - new Vector3(lastX, lastY, 0);
		
	    // With sensitivity 1 the player lands exactly under the pointer minus the offset; at 2 a
	    // 5-unit pointer step moves the player 10 units.
	    targetOffset = (targetOffset * gameMaster.touchSensitivity);
		
		desiredPosition = targetOffset + new Vector3(lastX, lastY, 0);
		
		desiredPosition.z = 0;
		
		if(desiredPosition.x > screenHalfX)
		{
			desiredPosition.x = screenHalfX;
		}
		
		if(desiredPosition.x < -screenHalfX)
		{
			desiredPosition.x = -screenHalfX;
		}
		
		if(desiredPosition.y > screenHalfY)
		{
			desiredPosition.y = screenHalfY;
		}
		
		if(desiredPosition.y < -screenHalfY)
		{
			desiredPosition.y = -screenHalfY;
		}
		
		// In the don't-touch tutorial, movement only counts once the pointer is more than 30.1
		// units away from the player.
		if(!levelMaster.tutorialDontTouch || dragAnywherePosition.magnitude > 30.1f)
		{
			distanceTraveled += Vector3.Distance(transform.position, desiredPosition);
		}
		
		transform.position = desiredPosition;
		
		// Recompute the offset after clamping and scaling so the next frame measures the pointer
		// change from here.
		dragAnywherePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition) - transform.position;
		
		// Tracks the largest pointer distance beyond 30 units from the player, for example 45
		// gives 15.
		if(dragAnywherePosition.magnitude - 30 > maxTouchDistanceFromPlayer)
		{
			maxTouchDistanceFromPlayer = dragAnywherePosition.magnitude - 30;
		}
	}
	
	/// <summary>
	/// Touch version of DragPlayer; highestTouchID must index a valid touch for GetTouch.
	/// </summary>
	void DragPlayerTouch()
	{
		lastX = transform.position.x;
		lastY = transform.position.y;
		
		Vector3 desiredPosition = Camera.main.ScreenToWorldPoint(Input.GetTouch(highestTouchID).position) - dragAnywherePosition;
		
		
		Vector3 targetOffset = desiredPosition - new Vector3(lastX, lastY, 0);
		
	    targetOffset = (targetOffset * gameMaster.touchSensitivity);
		
		desiredPosition = targetOffset + new Vector3(lastX, lastY, 0);

		
		desiredPosition.z = 0;
		
		if(desiredPosition.x > screenHalfX)
		{
			desiredPosition.x = screenHalfX;
		}
		
		if(desiredPosition.x < -screenHalfX)
		{
			desiredPosition.x = -screenHalfX;
		}
		
		if(desiredPosition.y > screenHalfY)
		{
			desiredPosition.y = screenHalfY;
		}
		
		if(desiredPosition.y < -screenHalfY)
		{
			desiredPosition.y = -screenHalfY;
		}
		
		if(!levelMaster.tutorialDontTouch || dragAnywherePosition.magnitude > 30.1f)
		{
			if(hasPlayerLiftedFingerSinceLevelStart == true)
			{
				distanceTraveled += Vector3.Distance(transform.position, desiredPosition);
			}
		}
		
		transform.position = desiredPosition;
		
		dragAnywherePosition = Camera.main.ScreenToWorldPoint(Input.GetTouch(highestTouchID).position) - transform.position;
		
		if(dragAnywherePosition.magnitude - 30 > maxTouchDistanceFromPlayer)
		{
			maxTouchDistanceFromPlayer = dragAnywherePosition.magnitude - 30;
		}
	}
	
	/// <summary>
	/// Desktop fallback when drag-anywhere is off: only a drag that starts on the player's collider
	/// moves it.
	/// </summary>
	void OnMouseDrag()
	{
		if(SystemInfo.deviceType == DeviceType.Desktop && !dead && !dragAnywhereEnabled)
		{
			DragPlayer();
		}
	}
	
	/// <summary>
	/// Sets dead first so collisions and input stop, shrinks to nothing, waits for the death sound,
	/// then restarts the level.
	/// </summary>
	IEnumerator Die()
	{
		levelMaster.playerDied = true;
		// The sound still plays at zero volume so the wait on audio.isPlaying keeps the same
		// timing with sound off.
		if(!gameMaster.playSounds)
		{
			audio.volume = 0;
		}
		audio.Play();
		dead = true;
		
		growing = false;
		//Shrink the player over time until it's gone.
		while(transform.localScale.x > 0)
		{
			transform.localScale -= new Vector3(7, 7, 0) * Time.deltaTime;
			yield return null;
		}
		playerMesh.renderer.enabled = false;
		while(audio.isPlaying)
		{
			yield return null;
		}
		
		levelMaster.RestartLevel();
	}	
	
	void OnCollisionEnter(Collision hitInfo)
	{
		BaseEnemy enemyHit = hitInfo.gameObject.GetComponent<BaseEnemy>();
		//Make sure it doesn't hit an already collected enemy
		if(!enemyHit.isCollected && !dead)
		{
			//First, if the player is not the same color as the enemy it hits, and player is not invincible, the player dies.
			if(enemyHit.currentColor != 2 && !invincible)
			{
				StartCoroutine(Die());
			}
			
			if(enemyHit.currentColor == 2)
			{
				enemyHit.GetCollected();
			}
		}
	}

	/// <summary>
	/// Catches enemies skipped by a fast move in one frame: casts three parallel rays, centre and
	/// both edges half the player's scale apart, back toward the previous position.
	/// </summary>
	void CheckMissedCollision (float dist)
	{
		RaycastHit theHit;
		Vector3 moveDir = (new Vector3(lastX, lastY, 0) - transform.position).normalized;
		Vector3 centreOffset = new Vector3(moveDir.y, -moveDir.x, 0) * (transform.localScale.x / 2);
		
		for(int i = -1; i < 2; i++)
		{
			if(Physics.Raycast(transform.position + centreOffset * i, moveDir, out theHit, dist))
			{
				BaseEnemy theEnemy = theHit.collider.gameObject.GetComponent<BaseEnemy>();
				
				if(theEnemy && !theEnemy.isCollected && !dead) //Only run if hit object was an enemy and is not already collected
				{
					//First, if the player is not the same color as the enemy it hits, and player is not invincible, the player dies.
					if(theEnemy.currentColor != 2 && !invincible)
					{
						StartCoroutine(Die());
						// Snaps the player onto the enemy that killed it so the death shows where
						// the hit was.
						transform.position = theEnemy.transform.position;
					}
					
					if(theEnemy.currentColor == 2)
					{
						theEnemy.GetCollected();
					}
				}
			}
		}
	}

	public void UnpauseGame()
	{
		dragAnywhereDragging = false;
	}
	
	void Update () 
	{
		//Rotate player
		transform.Rotate(0, 0,  -rSpeed * Time.deltaTime);
		
		
		// Highest fingerId among touches still down, and that touch's index for GetTouch; 0 when
		// there are none.
		int highestTouchIDTemp = 0;
		int highestTouchIndex = 0;
		for(int i = 0; i < Input.touchCount; i++)
		{
			Touch touch = Input.GetTouch(i);
			if(touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled)
			{
				if(touch.fingerId > highestTouchIDTemp)
				{
					highestTouchIDTemp = touch.fingerId;
					highestTouchIndex = i;
				}
			}
		}
		
		if(!levelMaster.gamePaused)
		{
			// During the final second of the level end timer the player shrinks away like on
			// death.
			if(gameMaster.levelEndTimer > 0 && gameMaster.levelEndTimer < 1)
			{
				if(transform.localScale.x > 0)
				{
					transform.localScale -= new Vector3(7, 7, 0) * Time.deltaTime;
				}
				else
				{
					playerMesh.renderer.enabled = false;
				}
			}
			
			if(growing)
			{
				if(transform.localScale.x < 2)
				{
					transform.localScale += new Vector3(7, 7, 0) * Time.deltaTime;
					// Clamp so a large frame time cannot overshoot scale 2.
					if(transform.localScale.x > 2)
					{
						transform.localScale = new Vector3(2, 2, 0);
					}
				}
				else
				{
					transform.localScale = new Vector3(2, 2, 0);
					growing = false;
				}
			}
			
			if(!dead)
			{
				//For computers
				if(dragAnywhereEnabled && SystemInfo.deviceType == DeviceType.Desktop)
				{
				
					//If there was a click then lock the dragAnywherePosition
					if(Input.GetMouseButtonDown(0))
					{
						dragAnywherePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition) - transform.position;
						dragAnywhereDragging = true;
					}
					
					if(Input.GetMouseButtonUp(0))
					{
						dragAnywhereDragging = false;
					}
					
					//If the mouse is being held, move the player
					if(dragAnywhereDragging)
					{
						DragPlayer();
					}
				}
				//For devices
				if(SystemInfo.deviceType == DeviceType.Handheld)
				{
					//If there is only one touch AND the player is not current being dragged, set the draggingPosition position.
					if(Input.touchCount == 1 && !dragAnywhereDragging)
					{
						dragAnywherePosition = Camera.main.ScreenToWorldPoint(Input.GetTouch(highestTouchIndex).position) - transform.position;
						dragAnywhereDragging = true;
					}
					
					//If a touch was lifted while dragging, reset the draggingPosition position
					if(Input.touchCount > 0 && dragAnywhereDragging && Input.touchCount < lastTouchCount)
					{
						dragAnywherePosition = Camera.main.ScreenToWorldPoint(Input.GetTouch(highestTouchIndex).position) - transform.position;
						lastTouchCount = Input.touchCount;
					}
					
					//If all touch is finished, it is no longer dragging
					if(Input.touchCount == 0)
					{
						dragAnywhereDragging = false;
						hasPlayerLiftedFingerSinceLevelStart = true;
					}
					
					if(Input.touchCount == 1 && dragAnywhereDragging)
					{
						DragPlayerTouch();		
					}
				}
				
				if(Input.GetKeyDown("space"))
				{
					levelMaster.PauseGame();
				}
				
				//Check if the player has hit a circler by using a raycast back to its' previous position
				float travelDist = Vector3.Distance(transform.position, new Vector3(lastX, lastY, 0));
				// Only moves longer than the player's own width need the raycast check.
				if( travelDist > transform.localScale.x)
				{
					CheckMissedCollision(travelDist);
				}
				
			}
		}
		
		// Recorded every frame, paused or not, so a lifted finger is detected against the previous
		// frame.
		lastTouchCount = Input.touchCount;
		
	}
}
