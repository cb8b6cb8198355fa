/*
 * Drives one clickable button on the title, map, records, options, name-entry or pause screen,
 * picking its behaviour from its GameObject name and its identity number. Start builds child
 * objects from Resources depending on name and identity: a spinning ring, a text label, a time
 * readout and map paths. SetColor then paints them from GameMaster's per-button map state.
 * OnMouseDown routes clicks to TitleMaster or GameMaster unless GameMaster.lockButtons is set.
 * FixedUpdate follows palette and records-screen changes and runs a timed animation that copies
 * mapButtonNewState into mapButtonState. Every instance shares mapButtonAnimationCount and
 * lockButtons through GameMaster, so input stays locked until all running animations finish.
 */
using UnityEngine;
using System.Collections;

public class TitleScreenButtons : MonoBehaviour {
	
	/// <summary>
	/// Found by object name in Start. levelMaster is looked up only when GameMaster is not on the
	/// title screen, and only the pause button reads it.
	/// </summary>
	private GameMaster gameMaster;
	private TitleMaster titleMaster;
	private LevelMaster levelMaster;
	
	/// <summary>
	/// Base address for name registration; PostUsername appends the escaped name and its hash as
	/// query parameters.
	/// </summary>
	string addNameURL = "http://scores.example/addname.php";
	private string secretKey = "YOUR_SECRET_KEY"; // Edit this value and make sure it's the same as the one stored on the server

	/// <summary>
	/// Character appended to the name entry when this object is named LetterButton.
	/// </summary>
	public string letter;
	
	GameObject buttonRingPrefab;
	GameObject buttonRing;
	/// <summary>
	/// Which palette colour the ring shows, so a palette change can repaint it: 0 red, 1 yellow, 2
	/// green. UpdateOptionsButtons uses 3 for its green and reapplies its own colour every
	/// FixedUpdate.
	/// </summary>
	int buttonRingState;
	
	GameObject pathPrefab;
	GameObject pathObject;
	GameObject pathLeft;
	GameObject pathRight;
	private Texture pathTexture;

	private string timeDisplay;
	GameObject timeTextPrefab;
	GameObject timeTextObject;
	private TextMesh timeText;
	
	public Sprite glyph;
	private SpriteRenderer glyphRenderer;
	/// <summary>
	/// colorChangeTimer counts down the map-state animation: 2 s for the suite just played, 3 s for
	/// other buttons, 0 when idle.
	/// </summary>
	float colorChangeTimer;
	/// <summary>
	/// screenChangeTimer delays SetColor by 0.1 s after entering or leaving the records screen;
	/// while textFlashTimer is positive it toggles the time text every 0.25 s.
	/// </summary>
	float screenChangeTimer;
	float textFlashTimer;
	
	bool clicked;
	/// <summary>
	/// Local copy of GameMaster.onRecordsScreen, compared each FixedUpdate so that entering and
	/// leaving each run once per transition.
	/// </summary>
	bool onRecordsScreen;
	
	/// <summary>
	/// Last palette index applied. It starts at 0, so a GameMaster palette other than 0 triggers a
	/// recolour on the first FixedUpdate.
	/// </summary>
	private int currentPalette;
		
	/// <summary>
	/// Below mapButtonState.Length the button is a map stage; below 13 it gets a time readout;
	/// below 6 it also gets path sprites; 14 marks an options button.
	/// </summary>
	public int identity;

	public Sprite[] spriteSheet;
	private SpriteRenderer spriteRenderer;
	
	private SpriteRenderer pathLeftRenderer;
	private SpriteRenderer pathRightRenderer;
	
	public string buttonTextString;
	public int buttonTextSize;
	private GameObject buttonTextObject;
	private TextMesh buttonText;
	
	/// <summary>
	/// Shown for five seconds when a visible but locked map button is clicked.
	/// </summary>
	public string lockMessage;
	
	/// <summary>
	/// Waits one second, clears any message and switches TitleMaster to the given screen. It sets
	/// nextScreen to 2, the screen PostUsername moves to after a successful save, then releases
	/// lockButtons, which the caller set before starting it.
	/// </summary>
	IEnumerator GoToDifferentScreenInOneSecond(int whichscreen) {
		yield return new WaitForSeconds(1);
		gameMaster.DestroyMessageInstantly();
		titleMaster.SetCurrentScreen(whichscreen);
		titleMaster.nextScreen = 2;
		gameMaster.lockButtons = false;
	}
	
	/// <summary>
	/// Registers a player name with the score server, sending the URL-escaped name and the MD5 of
	/// name plus secretKey. queryingNameDatabase stays true meanwhile, so the OK button ignores
	/// clicks and hides its ring and label. The request is polled once per frame and disposed after
	/// 5 seconds. A DUPLICATE reply shows a message and stays on the screen; an error or any reply
	/// other than 1 goes to screen 6; a reply of 1 stores the name in GameMaster and PlayerPrefs
	/// and moves to nextScreen.
	/// </summary>
	IEnumerator PostUsername(string name) {
		titleMaster.queryingNameDatabase = true;
		string hash = Utility.Md5Sum(name + secretKey);
		
		string post_url = addNameURL + "?name=" + WWW.EscapeURL(name) + "&hash=" + hash;
		
		gameMaster.DisplayMessage("CONNECTING...", 5f, 0);
		
		WWW hs_post = new WWW(post_url);
		
		float timeOut = Time.time + 5f;
		bool connected = true;
		
		while (!hs_post.isDone && connected) {
			yield return null;
			if (Time.time > timeOut) {
				connected = false;
				print ("timed out");
				// Disposing abandons the pending request; connected being false sends the flow to
				// screen 6 below.
				hs_post.Dispose();
				break;
			}
			
		}
		
		// Cleared before the reply is inspected, so the OK button becomes usable again whatever
		// the outcome.
		titleMaster.queryingNameDatabase = false;
			
		if (connected) {
			// Tested before the error check, so a DUPLICATE reply never leads to screen 6.
			if (hs_post.text == "DUPLICATE") {
				gameMaster.DisplayMessage("THAT NAME\nALREADY EXISTS", 3f,0);
			}
			else if (hs_post.error != null || hs_post.text != "1"){
				titleMaster.SetCurrentScreen(6);
			}
			else {
				gameMaster.playerName = name;
				PlayerPrefs.SetString("Player Name" , gameMaster.playerName);
				titleMaster.SetCurrentScreen(titleMaster.nextScreen);
				gameMaster.DestroyMessageInstantly();
			}
		}
		else {
			titleMaster.SetCurrentScreen(6);
		}
	}
	
	
	// Use this for initialization
	void Start () {
		// Order matters here: the ring, path renderers and time text must exist before SetColor
		// runs at the end and before FixedUpdate uses them. A scene without a TitleMaster object
		// leaves titleMaster null.
		GameObject titleHolder = GameObject.Find("TitleMaster");
		if (titleHolder) {
			titleMaster = titleHolder.GetComponent<TitleMaster>();
		}
		
		gameMaster = GameObject.Find("GameMaster").GetComponent<GameMaster>();
		if (!gameMaster.onTitleScreen) {
			levelMaster = GameObject.Find("LevelMaster").GetComponent<LevelMaster>();
		}
		
		// On small screens every button except the name-entry keys grows; the 1.2 is added, not
		// multiplied, so a scale of 1 becomes 2.2.
		if (gameMaster.adjustForSmallScreen) {
			if ((name != "LetterButton") && (name != "NameEraseButton") && (name != "NameOKButton")) {
				transform.localScale += new Vector3(1.2f,1.2f,1.2f);
			}
		}
		
		// The records button stays inactive until recordsSaved[1,4] is nonzero, which is identity
		// 0's slot in the identity*5+4 layout read in FixedUpdate.
		if (gameMaster.recordsSaved[1,4] == 0) {
			if (name == "RecordsButton") {
				gameObject.active = false;
			}
		}
		
		// The glyph is drawn by this object's own renderer; the ring is a separate child.
		glyphRenderer = renderer as SpriteRenderer;
			
		if (glyph) {
			glyphRenderer.sprite = glyph;
		}
		
		// The pause button gets no ring, so buttonRing and spriteRenderer stay null for it.
		if (name != "PauseButton") {
			buttonRingPrefab = Resources.Load("ButtonRing") as GameObject;
			buttonRing = Instantiate(buttonRingPrefab, transform.position, Quaternion.identity) as GameObject;
			buttonRing.name = "ButtonRing";
			buttonRing.transform.parent = transform;
			// The ring scales with the button: at a button scale of 2.2 it becomes 2.42 times its
			// prefab size.
			buttonRing.transform.localScale = buttonRing.transform.localScale * transform.localScale.x * 1.1f;
			
			
			
			spriteRenderer = buttonRing.renderer as SpriteRenderer;
			
			// Green, matching the colour set just below, so a later palette change repaints the
			// ring green.
			buttonRingState = 2;
			
			LoadTextures();
			
			spriteRenderer.sprite = spriteSheet[0];
			spriteRenderer.color = gameMaster.gameColor_Green;
		}
		
		// The same prefab serves both the label text and the time readout.
		timeTextPrefab = Resources.Load("MapScreenTimeDisplay") as GameObject;

		// A positive buttonTextSize gives the button a text label, which replaces any assigned
		// glyph.
		if (buttonTextSize > 0) {
			buttonTextObject = Instantiate(timeTextPrefab, transform.position, Quaternion.identity) as GameObject;
			buttonText = buttonTextObject.GetComponent<TextMesh>();
			buttonText.transform.parent = transform;
			
			buttonText.transform.position = buttonText.transform.position + new Vector3(0, -0.1f, 0);
			
			buttonText.text = buttonTextString;
			buttonText.fontSize = buttonTextSize;
			
			if (gameMaster.adjustForSmallScreen) {
				if ((name != "LetterButton") && (name != "NameEraseButton") && (name != "NameOKButton")) {
					// Integer division: size 60 becomes 72, while size 4 gains nothing.
					buttonText.fontSize += buttonText.fontSize/5;
				}
			}

			
			// Sizes of 100 and up drop a further 0.25 units; smaller sizes keep their place and
			// get tighter line spacing.
			if (buttonTextSize >= 100) {
				buttonText.transform.position = buttonText.transform.position + new Vector3(0, -0.25f, 0);
			}
			else {
				buttonText.lineSpacing = 0.8f;
			}
			
			buttonText.color = gameMaster.gameColor_Green;
			
			if (glyphRenderer.sprite != null) {
				glyphRenderer.enabled = false;
			}
		}

		// Created hidden; CreateTimeText fills and shows it on the records screen or after a
		// suite.
		if (identity < 13) {
			timeTextObject = Instantiate(timeTextPrefab, transform.position, Quaternion.identity) as GameObject;
			timeText = timeTextObject.GetComponent<TextMesh>();
			
			timeText.name = "TimeText";
			
			timeText.transform.parent = transform;
			
			timeText.transform.position = timeText.transform.position + new Vector3(0, -0.2f, 0);
			
			timeText.renderer.enabled = false;
		}

		
		// Paths come as a prefab with two named children. A path state below 2 hides the path and
		// 2 shows it green; state 1 is revealed in white during the FixedUpdate animation and then
		// promoted to 2.
		if (identity < 6) {
			pathPrefab = Resources.Load("MapPath") as GameObject;
			pathObject = Instantiate(pathPrefab, transform.position, Quaternion.identity) as GameObject;
			pathObject.name = "Paths";
			pathObject.transform.parent = transform;
			pathLeft = pathObject.transform.Find("MapPathLeft").gameObject;
			pathRight = pathObject.transform.Find("MapPathRight").gameObject;
			
			pathLeftRenderer = pathLeft.renderer as SpriteRenderer;
			pathRightRenderer = pathRight.renderer as SpriteRenderer;
			
			if (gameMaster.mapButtonPathLeftState[identity] < 2) {
				pathLeftRenderer.enabled = false;
			}
			else {
				pathLeftRenderer.enabled = true;
				pathLeftRenderer.color = gameMaster.gameColor_Green;
			}
			
			if (gameMaster.mapButtonPathRightState[identity] < 2) {
				pathRightRenderer.enabled = false;
			}
			else {
				pathRightRenderer.enabled = true;
				pathRightRenderer.color = gameMaster.gameColor_Green;
			}
		}
		
		// Options buttons take their ring colour from the current settings instead of the default
		// green.
		if (identity == 14) {
			UpdateOptionsButtons();
		}
		
		SetColor();
		audio.volume = 0.5f;
		
	}
	
	/// <summary>
	/// Reloads the ring's animation frames and paints the glyph in the current green, except on
	/// letter and pause buttons. FixedUpdate calls it again on each palette change so the glyph
	/// follows the new colours.
	/// </summary>
	public void LoadTextures() {
		spriteSheet = Resources.LoadAll<Sprite>("particle-loop-spritesheet");
		if ((name != "LetterButton") && (name != "PauseButton")) {
			glyphRenderer.color = gameMaster.gameColor_Green;
		}
		

	}
	
	/// <summary>
	/// Turns each settings button green with state 3 when its setting is on, and red with state 1
	/// otherwise. Of the three touch buttons, the one whose value (1.0, 1.5 or 2.0) equals
	/// touchSensitivity is green; any other value leaves all three red. It runs from Start and
	/// every FixedUpdate for identity 14, so the ring follows settings changed elsewhere.
	/// </summary>
	public void UpdateOptionsButtons() {
		
		if (name == "TouchSettings1xButton") {
			if (gameMaster.touchSensitivity == 1.0f) {
				spriteRenderer.color = gameMaster.gameColor_Green;
				buttonRingState = 3;
			}
			else {
				spriteRenderer.color = gameMaster.gameColor_Red;
				buttonRingState = 1;
			}
		}
		
		if (name == "TouchSettings2xButton") {
			if (gameMaster.touchSensitivity == 1.5f) {
				spriteRenderer.color = gameMaster.gameColor_Green;
				buttonRingState = 3;
			}
			else {
				spriteRenderer.color = gameMaster.gameColor_Red;
				buttonRingState = 1;
			}
		}
		
		if (name == "TouchSettings3xButton") {
			if (gameMaster.touchSensitivity == 2.0f) {
				spriteRenderer.color = gameMaster.gameColor_Green;
				buttonRingState = 3;
			}
			else {
				spriteRenderer.color = gameMaster.gameColor_Red;
				buttonRingState = 1;
			}
		}
		
		if (name == "PlayMusicButton") {
			if (gameMaster.playMusic) {
				spriteRenderer.color = gameMaster.gameColor_Green;
				buttonRingState = 3;
			}
			else {
				spriteRenderer.color = gameMaster.gameColor_Red;
				buttonRingState = 1;
			}
		}
		
		if (name == "PlaySoundsButton") {
			if (gameMaster.playSounds) {
				spriteRenderer.color = gameMaster.gameColor_Green;
				buttonRingState = 3;
			}
			else {
				spriteRenderer.color = gameMaster.gameColor_Red;
				buttonRingState = 1;
			}
		}
		
		if (name == "ShowSplitsButton") {
			if (gameMaster.showSplitTimes) {
				spriteRenderer.color = gameMaster.gameColor_Green;
				buttonRingState = 3;
			}
			else {
				spriteRenderer.color = gameMaster.gameColor_Red;
				buttonRingState = 1;
			}
		}
		
		if (name == "ShowDeltasButton") {
			if (gameMaster.showSplitDeltas) {
				spriteRenderer.color = gameMaster.gameColor_Green;
				buttonRingState = 3;
			}
			else {
				spriteRenderer.color = gameMaster.gameColor_Red;
				buttonRingState = 1;
			}
		}
	}
	
	/// <summary>
	/// Applies GameMaster's saved state for a map button. Invisible hides ring and glyph;
	/// visible-locked shows a red ring with no glyph; the unlocked states show the glyph with a
	/// red, yellow or green ring and record 0, 1 or 2 in buttonRingState. Identities outside the
	/// map range skip the switch. Paths are only ever turned on here, and only when their state is
	/// 2.
	/// </summary>
	public void SetColor() {
		
		if (identity < gameMaster.mapButtonState.Length) {
			switch (gameMaster.mapButtonState[identity]) {
				case GameMaster.MAP_BUTTON_STATE_INVISIBLE:
					glyphRenderer.enabled = false;
					buttonRing.renderer.enabled = false;
					break;
				case GameMaster.MAP_BUTTON_STATE_VISIBLE_LOCKED:
					spriteRenderer.color = gameMaster.gameColor_Red;
					buttonRingState = 0;
					glyphRenderer.enabled = false;
					buttonRing.renderer.enabled = true;
					break;
				case GameMaster.MAP_BUTTON_STATE_UNLOCKED_RED:
					spriteRenderer.color = gameMaster.gameColor_Red;
					buttonRingState = 0;
					glyphRenderer.enabled = true;
					buttonRing.renderer.enabled = true;
					break;
				case GameMaster.MAP_BUTTON_STATE_UNLOCKED_YELLOW:
					spriteRenderer.color = gameMaster.gameColor_Yellow;
					buttonRingState = 1;
					glyphRenderer.enabled = true;
					buttonRing.renderer.enabled = true;				
					break;
				case GameMaster.MAP_BUTTON_STATE_UNLOCKED_GREEN:
					spriteRenderer.color = gameMaster.gameColor_Green;
					buttonRingState = 2;
					glyphRenderer.enabled = true;
						buttonRing.renderer.enabled = true;
					break;
			}
			
			// On the records screen the glyph stays hidden even though the switch may have enabled
			// it.
			if (onRecordsScreen) {
				this.gameObject.renderer.enabled = false;	
			}
		}
		
		if (identity < 6) {
			if (gameMaster.mapButtonPathLeftState[identity] == 2) {
				pathLeftRenderer.enabled = true;
				pathLeftRenderer.color = gameMaster.gameColor_Green;
			}
			if (gameMaster.mapButtonPathRightState[identity] == 2) {
				pathRightRenderer.enabled = true;
				pathRightRenderer.color = gameMaster.gameColor_Green;
			}
		}
	}
	
	/// <summary>
	/// Ignored entirely while lockButtons is set: during map animations and while the screen-change
	/// coroutine waits.
	/// </summary>
	void OnMouseDown() {
		if (!gameMaster.lockButtons) {
			if (name == "LetterButton") {
				int nameLength = 0;
				if (titleMaster.nameEntryString != null) {
					nameLength = titleMaster.nameEntryString.Length;
				}
				// Names are capped at eight characters; further letters are dropped.
				if (nameLength < 8) {
					titleMaster.nameEntryString += letter;
					titleMaster.nameDisplay.currentText = titleMaster.nameEntryString;
				}
			}
			if (name == "NameEraseButton") {
				int nameLength = 0;
				if (titleMaster.nameEntryString != null) {
					nameLength = titleMaster.nameEntryString.Length;
				}
				// Erase on an empty name does nothing.
				if (nameLength > 0) {
					titleMaster.nameEntryString = titleMaster.nameEntryString.Remove(titleMaster.nameEntryString.Length - 1);
					titleMaster.nameDisplay.currentText = titleMaster.nameEntryString;
				}
			}
			// Blocked while a registration request is pending, so each tap sends at most one
			// request.
			if ((name == "NameOKButton") && (!titleMaster.queryingNameDatabase)){
				int nameLength = 0;
				if (titleMaster.nameEntryString != null) {
					nameLength = titleMaster.nameEntryString.Length;
				}
				bool banned = false;
				// Names under three characters get a message. Longer ones are searched
				// case-sensitively for any of the listed substrings and are sent only if none is
				// found.
				if (nameLength >= 3) {
					if ((titleMaster.nameEntryString.IndexOf("FUCK") != -1) || (titleMaster.nameEntryString.IndexOf("SHIT") != -1) || (titleMaster.nameEntryString.IndexOf("ASS") != -1) || (titleMaster.nameEntryString.IndexOf("FAG") != -1) || (titleMaster.nameEntryString.IndexOf("CUNT") != -1) || (titleMaster.nameEntryString.IndexOf("BITCH") != -1) || (titleMaster.nameEntryString.IndexOf("B!TCH") != -1) || (titleMaster.nameEntryString.IndexOf("NIGGER") != -1) || (titleMaster.nameEntryString.IndexOf("NIGG3R") != -1) || (titleMaster.nameEntryString.IndexOf("N1GGER") != -1) || (titleMaster.nameEntryString.IndexOf("N1GG3R") != -1) || (titleMaster.nameEntryString.IndexOf("N!GGER") != -1) || (titleMaster.nameEntryString.IndexOf("N!GG3R") != -1) || (titleMaster.nameEntryString.IndexOf("KIKE") != -1) || (titleMaster.nameEntryString.IndexOf("SPIC") != -1)) {
						gameMaster.DisplayMessage("DON'T BE RUDE",1,0);
						banned = true;	
					}
					if (!banned) {
						StartCoroutine(PostUsername(titleMaster.nameEntryString));
					}
				}
				else {
					gameMaster.DisplayMessage("PICK SOMETHING\nLONGER, PLEASE",1,0);
				}
			}
			
			// Non-pause buttons whose identity is beyond the map range are menu buttons: they play
			// the click and let TitleMaster act on their name. Map and pause buttons fall to the
			// else branch.
			if (((name != "PauseButtonQuit") && (name != "PauseButtonResume") && (name != "PauseButtonRetry") && (name != "PauseButton")) && (identity >= gameMaster.mapButtonState.Length)) {
				if (gameMaster.playSounds) {
					audio.Play();
				}
				titleMaster.OnButtonClicked(name);
				
				// The label is set after OnButtonClicked has run: STAGE SELECT while records are
				// shown, RECORDS otherwise.
				if (name == "RecordsButton") {
					if (gameMaster.onRecordsScreen) {
						buttonText.text = "STAGE\nSELECT";
					}
					else {
						buttonText.text = "RECORDS";
					}
				}
			}
			else {
				if (name == "PauseButtonQuit") {
					if (gameMaster.playSounds) {
						audio.Play();
					}
					gameMaster.QuitToTitle();
				}
				if (name == "PauseButtonRetry") {
					if (gameMaster.playSounds) {
						audio.Play();
					}
					gameMaster.RestartSuite();
				}
				if (name == "PauseButtonResume") {
					if (gameMaster.playSounds) {
						audio.Play();
					}
					gameMaster.UnpauseGame();
				}
				// Refused while the level is already paused, so a second tap does not pause again.
				if ((name == "PauseButton") && (!levelMaster.gamePaused)) {
					if (gameMaster.playSounds) {
						audio.Play();
					}
					gameMaster.PauseGame();
				}
				
				if (identity < gameMaster.mapButtonState.Length) {
					// Unlocked states from red upward are passed to TitleMaster; a locked button
					// plays the click and shows lockMessage instead.
					if (gameMaster.mapButtonState[identity] >= GameMaster.MAP_BUTTON_STATE_UNLOCKED_RED) {
						titleMaster.OnButtonClicked(name);
					}
					if (gameMaster.mapButtonState[identity] == GameMaster.MAP_BUTTON_STATE_VISIBLE_LOCKED) {
						if (gameMaster.playSounds) {
							audio.Play();
						}
						gameMaster.DisplayMessage(lockMessage,5,0);
					}
				}
				
			}
			
		}
	}
	
	/// <summary>
	/// Formats seconds as MM:SS, dropping fractions. For example, 125.7 gives 2 minutes, 5.7 left
	/// over and 5 seconds, shown as 02:05; minutes are not capped, so 6000 s shows 100:00. It needs
	/// the time text built in Start for identities below 13. The colour follows mapButtonNewState,
	/// the state the button is moving to.
	/// </summary>
	void CreateTimeText(float timeToConvert) {
		int minutes = Mathf.FloorToInt(timeToConvert/60.0f);
		float leftOverSeconds = timeToConvert - (minutes * 60);
		int seconds = (int)leftOverSeconds;
		
		timeDisplay = string.Format("{0:00}:{1:00}", minutes, seconds);
		
		timeText.text = timeDisplay;
		timeText.renderer.enabled = true;
		if (gameMaster.adjustForSmallScreen) {
			timeText.fontSize = 65;
		}
		
		if (gameMaster.mapButtonNewState[identity] == GameMaster.MAP_BUTTON_STATE_UNLOCKED_RED) {
			timeText.color = gameMaster.gameColor_Red;
		}
		if (gameMaster.mapButtonNewState[identity] == GameMaster.MAP_BUTTON_STATE_UNLOCKED_YELLOW) {
			timeText.color = gameMaster.gameColor_Yellow;
		}
		if (gameMaster.mapButtonNewState[identity] == GameMaster.MAP_BUTTON_STATE_UNLOCKED_GREEN) {
			timeText.color = gameMaster.gameColor_Green;
		}
	}
	
	/// <summary>
	/// Runs each physics step and does several separate jobs in order: name-entry colours, palette
	/// recolouring, options refresh, records-screen transitions, the delayed SetColor, ring
	/// rotation and the map-state animation.
	/// </summary>
	void FixedUpdate () {
		// Resets the records label while TitleMaster.currentlyMoving is set.
		if ((name == "RecordsButton") && (titleMaster.currentlyMoving)) {
			buttonText.text = "RECORDS";
		}
	
		if ((name == "NameEraseButton") || (name == "NameOKButton")) {
			int nameLength = 0;
			if (titleMaster.nameEntryString != null) {
				nameLength = titleMaster.nameEntryString.Length;
			}
			// Erase needs at least 1 character and OK at least 3 to turn green; below that the
			// ring is red.
			int minimumLength = 0;
			
			if (name == "NameEraseButton") {
				minimumLength = 1;
			}
			if (name == "NameOKButton") {
				minimumLength = 3;
			}
			
			if (nameLength < minimumLength) {
				spriteRenderer.color = gameMaster.gameColor_Red;
			}
			else {
				spriteRenderer.color = gameMaster.gameColor_Green;
				if (name == "NameOKButton") {
					// While a request is pending the OK button's ring and label vanish; they
					// reappear once PostUsername clears the flag.
					if (titleMaster.queryingNameDatabase) {
						buttonText.renderer.enabled = false;
						buttonRing.renderer.enabled = false;
					}
					else {
						buttonText.renderer.enabled = true;
						buttonRing.renderer.enabled = true;
					}
				}
			}
		}
		
		// On a palette change, reapplies every colour from GameMaster's current palette, with
		// buttonRingState choosing the ring colour.
		if (gameMaster.currentPalette != currentPalette) {
			currentPalette = gameMaster.currentPalette;
			
			LoadTextures();
			if (buttonText) {
				buttonText.color = gameMaster.gameColor_Green;
			}
			
			if (buttonRing != null) {
				if (buttonRingState == 0) {
					spriteRenderer.color = gameMaster.gameColor_Red;
				}
				if (buttonRingState == 1) {
					spriteRenderer.color = gameMaster.gameColor_Yellow;
				}
				if (buttonRingState == 2) {
					spriteRenderer.color = gameMaster.gameColor_Green;
				}
			}
			
			
			// If pathLeft exists, both path renderers were set up in Start.
			if (pathLeft) {
				pathLeftRenderer.color = gameMaster.gameColor_Green;
				pathRightRenderer.color = gameMaster.gameColor_Green;
			}
		}
		
		if (identity == 14) {
			UpdateOptionsButtons();
		}
		
		// Identities below 12 show their best time on the records screen. Identity 11 reads
		// recordsSaved[0,49]; the others read recordsSaved[1, identity*5+4], so identity 3 reads
		// [1,19].
		if (identity < 12) {
			if (gameMaster.onRecordsScreen && !onRecordsScreen) {
				// The ring shows white with state 0 for 0.1 s, after which SetColor restores the
				// saved colours.
				spriteRenderer.color = Color.white;
				buttonRingState = 0;
				screenChangeTimer = 0.1f;
				onRecordsScreen = true;
				
				glyphRenderer.enabled = false;
				
				float timeToDisplay;
				
				if (identity == 11) {
					timeToDisplay = gameMaster.recordsSaved[0,49];
				}
				else {
					timeToDisplay = gameMaster.recordsSaved[1,identity * 5 + 4];
				}
				
				// A time of 0 or less counts as no record, so the text stays hidden.
				if (timeToDisplay > 0) {
					CreateTimeText(timeToDisplay);
				}
			}
			if (!gameMaster.onRecordsScreen && onRecordsScreen) {
				onRecordsScreen = false;
				spriteRenderer.color = Color.white;
				buttonRingState = 0;
				screenChangeTimer = 0.1f;
				// Leaving the records screen hides the time again and runs the same 0.1 s white
				// flash.
				timeText.renderer.enabled = false;
			}
		}
		
		if (screenChangeTimer > 0) {
			screenChangeTimer -= Time.deltaTime;
			if (screenChangeTimer <= 0) {
				screenChangeTimer = 0;
				SetColor();
			}
		}
		
		if (buttonRing != null) {
			// Spins the ring clockwise at 144 degrees per second, one turn every 2.5 s.
			buttonRing.transform.Rotate(new Vector3(0,0,-144 * Time.deltaTime));
		}
		
		// The button of the suite just played starts a 2 s animation that shows the run's time
		// flashing every 0.25 s. The colorChangeTimer check lets it start only once. Each
		// animation that starts increments mapButtonAnimationCount and locks input.
		if ((identity == gameMaster.whichSuite) && (colorChangeTimer == 0)) {
			gameMaster.mapButtonAnimationCount++;
			gameMaster.lockButtons = true;
			
			colorChangeTimer = 2;
			glyphRenderer.enabled = false;
			CreateTimeText(gameMaster.currentTime);
			
			textFlashTimer = 0.25f;
		}
		
		if (identity < 13) {
			// Other buttons whose saved state differs from the new one get a 3 s animation with no
			// time text; the played suite's button is left to the branch above.
			if ((gameMaster.mapButtonState[identity] != gameMaster.mapButtonNewState[identity]) && (colorChangeTimer == 0) && (gameMaster.whichSuite != identity)) {
				colorChangeTimer = 3;
				gameMaster.mapButtonAnimationCount++;
				gameMaster.lockButtons = true;
			}
		}
		
		if (colorChangeTimer > 0) {
			if (textFlashTimer > 0) {
				textFlashTimer -= Time.deltaTime;
				// Each 0.25 s tick flips the time text's visibility.
				if (textFlashTimer < 0) {
					textFlashTimer = 0.25f;
					if (timeText.renderer.enabled) {
						timeText.renderer.enabled = false;
					}
					else {
						timeText.renderer.enabled = true;
					}
				}
			}
			
			colorChangeTimer -= Time.deltaTime;
			// In the last 0.1 s the ring turns white and newly opened paths (state 1) appear
			// white, before SetColor paints the final colours.
			if (colorChangeTimer < 0.1f) {
				buttonRing.renderer.enabled = true;
				spriteRenderer.color = Color.white;
				buttonRingState = 0;
				
				if (identity < 6) {
					if (gameMaster.mapButtonPathLeftState[identity] == 1) {
						pathLeft.renderer.enabled = true;
						pathLeftRenderer.color = Color.white;
					}
					if (gameMaster.mapButtonPathRightState[identity] == 1) {
						pathRight.renderer.enabled = true;
						pathRightRenderer.color = Color.white;
					}
				}
			}
			
			if (colorChangeTimer < 0) {
				// textFlashTimer is positive once this button has shown a run time, so hints and
				// result sounds fire only then. Each hint appears once, tracked in
				// instructionDisplayed.
				if (textFlashTimer > 0) {
					timeText.renderer.enabled = false;
					
					if ((gameMaster.mapButtonNewState[identity] == GameMaster.MAP_BUTTON_STATE_UNLOCKED_GREEN) && (identity == 0) && (!gameMaster.instructionDisplayed[GameMaster.INSTRUCTION_MORE_DANGEROUS_PATH])) {
						gameMaster.DisplayMessage("LEFTWARD IS EASIER\nRIGHTWARD IS HARDER",5,1);
						gameMaster.instructionDisplayed[GameMaster.INSTRUCTION_MORE_DANGEROUS_PATH] = true;
					}
					
					if ((gameMaster.mapButtonNewState[identity] == GameMaster.MAP_BUTTON_STATE_UNLOCKED_GREEN) && (identity == 10) && (!gameMaster.instructionDisplayed[GameMaster.INSTRUCTION_BEAT_LES_BATARDS])) {
						gameMaster.DisplayMessage("THAT WAS AMAZING",5,1);
						gameMaster.instructionDisplayed[GameMaster.INSTRUCTION_BEAT_LES_BATARDS] = true;
					}
					
					// Praise for identity 11 when the saved time is under 600 s, that is, ten
					// minutes.
					if ((identity == 11) && (gameMaster.recordsSaved[0,49] < 600f) && (!gameMaster.instructionDisplayed[GameMaster.INSTRUCTION_YOU_ARE_A_SUPER_PLAYER])) {
						gameMaster.instructionDisplayed[GameMaster.INSTRUCTION_YOU_ARE_A_SUPER_PLAYER] = true;
						gameMaster.DisplayMessage("YOU ARE A SUPER PLAYER!",5,0);
					}
					
					if ((gameMaster.mapButtonNewState[identity] == GameMaster.MAP_BUTTON_STATE_UNLOCKED_YELLOW) && (!gameMaster.instructionDisplayed[GameMaster.INSTRUCTION_FINISH_UNDER_TWO_THIRTY]) && (identity < 6)) {
						gameMaster.DisplayMessage("FINISH IN UNDER 2:30\nTO UNLOCK ANOTHER PATH",5,1);
						gameMaster.instructionDisplayed[GameMaster.INSTRUCTION_FINISH_UNDER_TWO_THIRTY] = true;
					}
					
					// A red result gives the five-minute hint. Yellow or green plays the switch
					// sound; a button already green before this update that has newRecord set also
					// chimes and announces the record, unless another message is showing.
					if (gameMaster.mapButtonNewState[identity] == GameMaster.MAP_BUTTON_STATE_UNLOCKED_RED) {
						if ((!gameMaster.instructionDisplayed[GameMaster.INSTRUCTION_FINISH_UNDER_FIVE]) && (identity < 6)) {
							gameMaster.DisplayMessage("FINISH IN UNDER 5:00\nTO UNLOCK MORE SUITES",5,1);
							gameMaster.instructionDisplayed[GameMaster.INSTRUCTION_FINISH_UNDER_FIVE] = true;
						}
					}
					else {
						if (gameMaster.playSounds) {
							titleMaster.soundSwitch.Play();
						}
						if ((gameMaster.mapButtonState[identity] == GameMaster.MAP_BUTTON_STATE_UNLOCKED_GREEN) && (gameMaster.newRecord)) {
							if (gameMaster.playSounds) {
								titleMaster.soundChime.Play();
							}
							if (gameMaster.messageTextTimer <= 0) {
								gameMaster.DisplayMessage("NEW RECORD!",5,0);
							}
						}
					}
				}
				
				// Clearing whichSuite stops the played-suite check from restarting this animation.
				colorChangeTimer = 0;
				gameMaster.whichSuite = -1;
				
				if (gameMaster.playSounds) {
					titleMaster.soundSwitch.Play();
				}
				
				// Committing the new state also stops the 3 s animation from retriggering.
				if (gameMaster.mapButtonState[identity] != gameMaster.mapButtonNewState[identity]) {
					gameMaster.mapButtonState[identity] = gameMaster.mapButtonNewState[identity];
				}
				
				// Opened paths move from 1 to 2 so SetColor shows them green.
				if (identity < 6) {
					if (gameMaster.mapButtonPathLeftState[identity] == 1) {
						gameMaster.mapButtonPathLeftState[identity] = 2;
					}
					if (gameMaster.mapButtonPathRightState[identity] == 1) {
						gameMaster.mapButtonPathRightState[identity] = 2;
					}
				}
				
				SetColor();
				gameMaster.mapButtonAnimationCount--;
				// The last animation to finish releases input. If GameMaster reports a connection
				// and no player name is stored, input is locked again and screen 8 opens after a
				// second. Otherwise, when no message is showing, a records hint after more than 3
				// attempts, or screen 10 after more than 7, appears once each.
				if (gameMaster.mapButtonAnimationCount == 0) {
					gameMaster.lockButtons = false;
					if (gameMaster.isInternetConnected == 1) {
						if (gameMaster.playerName == null) {
							gameMaster.lockButtons = true;
							StartCoroutine(GoToDifferentScreenInOneSecond(8));
						}
						else {
							if (gameMaster.messageTextTimer <= 0) {
								if ((gameMaster.attemptsCount > 3) && (!gameMaster.instructionDisplayed[GameMaster.INSTRUCTION_CHECK_RECORDS])) {
									gameMaster.DisplayMessage("HAVE YOU CHECKED\nYOUR RECORDS?",5,1);
									gameMaster.instructionDisplayed[GameMaster.INSTRUCTION_CHECK_RECORDS] = true;
								}
								else if ((gameMaster.attemptsCount > 7) && (!gameMaster.displayedReviewLink)) {
									gameMaster.lockButtons = true;
									gameMaster.displayedReviewLink = true;
									StartCoroutine(GoToDifferentScreenInOneSecond(10));
								}
							}
						}
					}
				}
			}
		}
	}
}
