/*
 * Keeps one game-wide controller alive across scene loads and runs the game's session flow:
 * starting a run, the in-level HUD, music changes, on-screen messages, saved progress, options and
 * analytics posts. A run begins with StartGameAfterMapScroll, which sets the mode and level range
 * and loads the first level scene. Each finished level goes through EndLevel to record its time
 * and show splits, then LoadNextLevel. Once currentLevel passes lastLevel, Update starts
 * ReturnToTitle, which saves records, applies map unlocks and loads the title scene, the last
 * build index. InitGame reads all progress and options from PlayerPrefs at launch, and the end of
 * a run writes them back. Several coroutines (music fades, timer flashing, delayed messages, web
 * requests) share the current level, times and audio sources, so the order in which they start
 * matters.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Awake destroys any later copy of this component and keeps the first one through scene loads, so
/// every field below is state that outlives each level scene.
/// </summary>
public class GameMaster : MonoBehaviour {
	/// <summary>
	/// Sizes instructionDisplayed. Each index below addresses one flag there and one "Inline
	/// Instruction n" key, which SaveOptions, LoadOptions and ClearUserData all loop over.
	/// </summary>
	public const int INSTRUCTION_COUNT = 13;

	public const int INSTRUCTION_FINISH_UNDER_FIVE = 0;
	public const int INSTRUCTION_FINISH_UNDER_TWO_THIRTY = 1;
	public const int INSTRUCTION_MORE_DANGEROUS = 2;
	public const int INSTRUCTION_CHECK_RECORDS = 3;
	public const int INSTRUCTION_TOUCH_RECORDS = 4;
	public const int INSTRUCTION_ALTERNATE_PALETTE = 5;
	public const int INSTRUCTION_DONT_TOUCH_REMINDER = 6;
	public const int INSTRUCTION_MORE_DANGEROUS_PATH = 7;
	public const int INSTRUCTION_INGAME_FINISH_UNDER_FIVE = 8;
	public const int INSTRUCTION_INGAME_FINISH_UNDER_TWO_THIRTY = 9;
	public const int INSTRUCTION_YOU_ARE_A_SUPER_PLAYER = 10;
	public const int INSTRUCTION_BEAT_LES_BATARDS = 11;
	public const int INSTRUCTION_EACH_LEVEL_IS_A_PUZZLE = 12;

	/// <summary>
	/// Role colours for good, middling and bad results, used by the timer flash, split times and
	/// messages. UpdateColors reassigns them from currentPalette and the snowflake override.
	/// </summary>
	public Color gameColor_Green;
	public Color gameColor_Yellow;
	public Color gameColor_Red;

	static GameMaster instance = null;
	/// <summary>
	/// Null until the first Awake runs.
	/// </summary>
	public static GameMaster Instance { get { return instance; } }

	public string playerName;

	public GameObject BaseGUIText;

	public float orthoCameraSize;

	/// <summary>
	/// Times indexed [mode, level - 1], with mode 0 for Gran Turismo and mode 1 for suite survival,
	/// so level 50 of Gran Turismo is [0,49]. records holds the run in progress; recordsSaved holds
	/// the stored run. A stored value of 0 means no record exists.
	/// </summary>
	public float[,] records;
	public float[,] recordsSaved;

	// Map Behaviour
	public int[] mapButtonState;
	/// <summary>
	/// mapButtonState holds the states loaded at launch, while UnlockSuites writes newly earned
	/// states into mapButtonNewState. SaveMapButtonStates persists the new array, so the next
	/// launch loads those values into both arrays.
	/// </summary>
	public int[] mapButtonNewState;

	/// <summary>
	/// Indexed by suite 0 to 5; an entry becomes 1 once a fast enough run opens that suite's left
	/// (easy) or right (hard) path.
	/// </summary>
	public int[] mapButtonPathLeftState;
	public int[] mapButtonPathRightState;

	/// <summary>
	/// For suite s (0 to 5), mapPathEasy[s] is the button opened by finishing under highTime and
	/// mapPathHard[s] the one opened under lowTime.
	/// </summary>
	public int[] mapPathEasy;
	public int[] mapPathHard;

	/// <summary>
	/// Number of path openings still needed before a button unlocks. UnlockSuites decrements it and
	/// sets the button to red when it reaches 0.
	/// </summary>
	public int[] mapButtonLockCount;

	public const int LEVELS_PER_SUITE = 5;
	public const int NUM_OF_LEVELS = 11;

	/// <summary>
	/// The states are ordered, so UnlockSuites can use "&lt;" to mean "not yet at least this
	/// state".
	/// </summary>
	public const int MAP_BUTTON_STATE_INVISIBLE = 0;
	public const int MAP_BUTTON_STATE_VISIBLE_LOCKED = 1;
	public const int MAP_BUTTON_STATE_UNLOCKED_RED = 2;
	public const int MAP_BUTTON_STATE_UNLOCKED_YELLOW = 3;
	public const int MAP_BUTTON_STATE_UNLOCKED_GREEN = 4;

	public const int PALETTE_TRAFFIC = 0;
	public const int PALETTE_MIAMI_VICE = 1;
	public const int PALETTE_HEATMAP = 2;
	public const int PALETTE_RED_ALERT = 3;

	// Time limits for suite survival and Gran Turismo modes
	const float TIME_SUITE_HIGH = 300f;
	/// <summary>
	/// A suite run under 150 s flashes green, under 300 s yellow, otherwise red; Gran Turismo uses
	/// 900 s and 1200 s the same way.
	/// </summary>
	const float TIME_SUITE_LOW = 150f;
	const float TIME_GT_HIGH = 1200f;
	const float TIME_GT_LOW = 900f;

	// Attempts to display instructions
	public int attemptsCount;
	public bool displayedReviewLink;

	// any in-game hints
	public bool tutorialMode;

	// message to player when finished a level
	public bool newRecord;

	// for the map screen
	public bool returningFromGamePlay;
	public bool dropCamera;

	/// <summary>
	/// One flag per instruction index, true once that hint has been shown; persisted by
	/// SaveOptions.
	/// </summary>
	public bool[] instructionDisplayed;

	GameObject instructionPrefab;

	public int mapButtonAnimationCount;
	public bool lockButtons;
	public bool onRecordsScreen;

	// Toggle debug mode
	public bool debugMode;

	// Toggle snowflake
	public bool snowflakeMode;

	// Variables that store options
	public int currentPalette;
	public bool[] paletteUnlocked;

	public bool playMusic;
	public bool playSounds;

	public bool showSplitTimes;
	public bool showSplitDeltas;

	public float touchSensitivity;

	// Check for proper Internet connection
	public int isInternetConnected;

	// Offline mode or not enough room on login window
	public bool playingAsGuest;

	// Analytics custom variables
	public int analyticsDeathCount;

	public float analyticsAbsoluteTime;

	public int analyticsTotalDeathCount;

	public float analyticsMaxDistance;
	public float analyticsDistanceTraveled;

	// Set these with debug counter
	float analyticsLowFPS;
	float analyticsAvgFPS;

	// Timing variables
	float splitTime;
	/// <summary>
	/// splitTime is the last level's run time minus the saved time (positive means slower).
	/// splitTimeOld keeps the previous level's split, and splitTimeCompare is their difference.
	/// </summary>
	float splitTimeCompare;
	float splitTimeOld;

	// text Flashing variables
	public Color textFlashColor;

	// Which screen on the Title is selected
	public int titleScreenCurrentScreen;

	// Variables that store level numbers for gameplay functions
	int lastLevel;
	/// <summary>
	/// lastLevel and startLevel bound the current run: levels 1 to 50 in Gran Turismo, five levels
	/// from the chosen start otherwise. Update ends the run as soon as currentLevel exceeds
	/// lastLevel.
	/// </summary>
	int startLevel;

	// Mode of game play
	public int gameMode;
	/// <summary>
	/// gameMode is 0 for Gran Turismo, 1 for suite survival and 2 for the in-game tutorial.
	/// currentLevel doubles as the scene build index passed to Application.LoadLevel and is reset
	/// to 0 when returning to the title.
	/// </summary>
	public int currentLevel;
	public float currentTime;

	// variable for holding the time remaining on the timer after completing a level
	public float levelEndTimer;

	// Other GameObject variables
	LevelMaster levelMaster;
	public HUDFPS hudfps;

	GameObject pauseMenuButtonsPrefab;
	public GameObject pauseMenuButtons;

	GameObject pauseButton;
	public GameObject pauseButtonPrefab;
	Vector3 pauseButtonPos;
	bool pauseButtonMoving;

	public GameObject timeText;
	public GameObject levelNameText;
	bool timeTextMoving;
	bool levelNameTextMoving;

	bool splitTextMoving;
	bool splitDeltaTextMoving;

	GameObject splitText;
	GameObject splitDeltaText;

	// New test message displayer
	public GameObject messageText;
	/// <summary>
	/// Message timing: messageTextTimer counts down through the delay plus the visible time. The
	/// text stays hidden while the timer is above messageTextDisappearTime, and
	/// messageTextDisappears decides whether it is cleared when the timer reaches zero.
	/// </summary>
	float messageTextDisappearTime;
	float messageTextDelayTime;
	public float messageTextTimer;
	bool messageTextDisappears;

	// Variables for music
	public AudioSource soundClick;
	public AudioSource musicStart;
	public AudioSource musicLoop;

	public string[] soundtrackStart;
	public string[] soundtrackLoop;

	AudioClip nextMusicStart;
	AudioClip nextMusicLoop;

	public string nameOfCurrentLevel;

	// Text positions
	Vector2 levelNameTextPos = new Vector2(0.975f, 0.95f);
	/// <summary>
	/// Viewport coordinates (0 to 1 across the screen) that the HUD texts slide toward and then
	/// snap to in UpdateGUI.
	/// </summary>
	Vector2 timeTextPos = new Vector2(0.025f, 0.95f);

	Vector2 splitTextPos = new Vector2(0.025f, 0.9f); 
	Vector2 splitDeltaTextPos = new Vector2(0.975f, 0.9f);

	// Other in-game things
	public bool onTitleScreen = true;

	// internal bool for gathering time limit data
	bool displayTime = true;

	// external bool for toggling instructions
	public bool displayInstructions=true;

	/// <summary>
	/// StartGame overwrites these per mode; tutorial runs leave whatever values the previous run
	/// set.
	/// </summary>
	public float highTime = 300;
	public float lowTime = 150;

	// Flag to distinguish between Gran Turismo mode Suite Mode
	public int whichSuite = -1;

	// How often (in frames) garbage collection is forced
	int garbageCollectionFrequency = 30;

	// Adapt to screen height for tablets
	public bool adjustForSmallScreen;

	// SecretKey for Analytics
	string secretKey = "YOUR_SECRET_KEY"; // Edit this value and make sure it's the same as the one stored on the server

	// Analytics URLs
	string addLevelAnalyticsURL = "http://www.game-server.example/addlevelanalytics.php";

	/// <summary>
	/// Resets the time scale before anything else so a paused state cannot carry into the new
	/// scene.
	/// </summary>
	void Awake() {
		Time.timeScale = 1.0f;
		dropCamera = false;

		LoadMusicClips ();

		paletteUnlocked = new bool[4];

		// HACK to manage screen size issues on Android
		adjustForSmallScreen = false;
		// Computes the physical diagonal in inches from pixels and dpi. For example, a 1080×1920
		// screen at 440 dpi is about 2.45 by 4.36 inches, a diagonal near 5.0, so the flag is set.
		// A dpi of 0 gives an infinite float result, so the flag stays false.
		if (SystemInfo.deviceType == DeviceType.Handheld) { 
			float screenSizeX = Screen.width / Screen.dpi;
			float screenSizeY = Screen.height / Screen.dpi;
			
			// calculate Hypotenuse
			double calcScreenSize = Mathf.Sqrt(Mathf.Pow(screenSizeX,2.0f) + Mathf.Pow(screenSizeY,2.0f));
			
			if(calcScreenSize <= 6.0)
				adjustForSmallScreen = true;
		}
		
		// establish singleton
		if (instance != null && instance != this) {
			// A duplicate stops here, so it never creates a pause menu or message text and never
			// calls InitGame.
			Destroy(this.gameObject);
			return;
		} else {
			instance = this;
		}

		DontDestroyOnLoad(this.gameObject);

		// Raises the frame cap so the device's own limit decides the frame rate.
		Application.targetFrameRate = 300;

		// get current Level to determine if it is menu (may cause problems with future levels)
		currentLevel = Application.loadedLevel;

		// The title is the last scene in the build, so a launch from any other scene is treated as
		// a level. That level scene must contain objects named "LevelMaster" and "FPScounter",
		// because GetComponent is called on Find's result without a check.
		if (currentLevel == Application.levelCount - 1) {
			onTitleScreen = true;
		} else {
			onTitleScreen=false;
			levelMaster = GameObject.Find ("LevelMaster").GetComponent<LevelMaster>();
			hudfps = GameObject.Find("FPScounter").GetComponent<HUDFPS>();
		}

		//grab the FPS counter
		hudfps = GameObject.Find ("FPScounter").GetComponent<HUDFPS>();

		// adjust camera FOV depending on aspect ratio
		SetCameraSize();
		
		// Load in needed GUI elements
		pauseMenuButtonsPrefab = (GameObject) Resources.Load("PauseMenuButtons");
		// The pause menu is spawned far above the view (y = 100) and parented to this object so it
		// survives scene loads. QuitToTitle moves it back to the same spot.
		pauseMenuButtons = (GameObject) Instantiate(pauseMenuButtonsPrefab, new Vector3(0f, 100f, 30f), Quaternion.identity);
		pauseMenuButtons.name = "PauseMenuButtons";
		pauseMenuButtons.transform.parent = this.transform;

		// Create message
		CreateMessageText ();

		// Runs only on the surviving instance, after the pause menu and message text exist.
		InitGame();
	}

	/// <summary>
	/// Screens narrower than 0.624 width to height get a larger orthographic size to fit more
	/// vertically. For example, 9:16 (0.5625) gets 24 and 2:3 (0.667) gets 22.
	/// </summary>
	public void SetCameraSize(){//call this whenever the screen size changes

		if (Camera.main.aspect < 0.624f) {
			orthoCameraSize = 24.0F;
		} else {
			orthoCameraSize = 22.0F;
		}
		Camera.main.orthographicSize = orthoCameraSize;
		Camera.main.backgroundColor = new Color(0f,0f,0f,0f);// is transparent
	}

	/// <summary>
	/// Forwards to PauseGame, which does nothing while no LevelMaster is held, such as on the title
	/// screen.
	/// </summary>
	void OnApplicationPause() {
		PauseGame();
	}

	/// <summary>
	/// Index 0 is the title track, and index k + 1 is the track for suite k (levels 5k+1 to 5k+5).
	/// Entries whose start and loop paths match play a single clip for both parts.
	/// </summary>
	void LoadMusicClips() {
		// The soundtrack arrays hold 12 tracks, indices 0 to 11. CueMusic(currentLevel/5 + 1) stays
		// in range only while currentLevel is at most 54.
		soundtrackStart = new string[12];
		soundtrackLoop = new string[12];

		//theme 2
		soundtrackStart[0] = "music/theme2 - start";
		soundtrackLoop[0] = "music/theme2 - loop";
	
		//pop2
		soundtrackStart[1] = "music/pop2 - loop";
		soundtrackLoop[1] = "music/pop2 - loop";

		//hammer
		soundtrackStart[2] = "music/hammer - start";
		soundtrackLoop[2] = "music/hammer - loop";

		//blup2
		soundtrackStart[3] = "music/blupblup - start";
		soundtrackLoop[3] = "music/blupblup - loop";
		
		// slow3
		soundtrackStart[4] = "music/slow3 - start";
		soundtrackLoop[4] = "music/slow3 - loop";

		//tension
		soundtrackStart[5] = "music/five2 - start";
		soundtrackLoop[5] = "music/five2 - loop";

		//oncefast
		soundtrackStart[6] = "music/oncefast - start";
		soundtrackLoop[6] = "music/oncefast - loop";
		
		//crystal
		soundtrackStart[7] = "music/crystal - start";
		soundtrackLoop[7] = "music/crystal - loop";

		//clock
		soundtrackStart[8] = "music/clockalt - start";
		soundtrackLoop[8] = "music/clockalt - loop";

		//reprise
		soundtrackStart[9] = "music/reprise - start";
		soundtrackLoop[9] = "music/reprise - loop";

		//cathedral
		soundtrackStart[10] = "music/cathedralstr - loop";
		soundtrackLoop[10] = "music/cathedralstr - loop";

		//pop2
		soundtrackStart[11] = "music/pop2 - loop";
		soundtrackLoop[11] = "music/pop2 - loop";
	}

	/// <summary>
	/// Only loads clips into the cue slots; nothing changes audibly until PlayCuedMusic. When start
	/// and loop share a path, the clip is loaded once and used for both.
	/// </summary>
	void CueMusic(int whichMusic) {
		nextMusicStart = (AudioClip)Resources.Load(soundtrackStart[whichMusic]);
		if (soundtrackStart[whichMusic] == soundtrackLoop[whichMusic]) {
			nextMusicLoop = nextMusicStart;
		} else {
			nextMusicLoop = (AudioClip)Resources.Load(soundtrackLoop[whichMusic]);
		}
	}

	/// <summary>
	/// Needs a prior CueMusic, since it swaps the cued clips into both sources after unloading the
	/// current ones. The loop source is scheduled on the DSP clock to begin exactly when the start
	/// clip ends, so the seam has no gap.
	/// </summary>
	void PlayCuedMusic() {
		Resources.UnloadAsset(musicStart.clip);
		Resources.UnloadAsset(musicLoop.clip);
		
		musicStart.clip = nextMusicStart;
		musicLoop.clip = nextMusicLoop;
		musicLoop.loop = true;
		musicStart.Play();
		musicLoop.PlayScheduled(AudioSettings.dspTime + musicStart.clip.length);
	}

	/// <summary>
	/// The message sits at the bottom centre in viewport coordinates, with its font size scaled to
	/// screen width (720 px gives 720 / 17 = 42 by integer division). It starts hidden and empty
	/// until DisplayMessage fills it.
	/// </summary>
	public void CreateMessageText() {
		messageText = Instantiate (BaseGUIText, new Vector2 (0.5f, 0.075f), Quaternion.identity) as GameObject;
		messageText.guiText.fontSize = Screen.width / 17;
		messageText.guiText.anchor = TextAnchor.MiddleCenter;
		messageText.guiText.alignment = TextAlignment.Center;
		messageText.guiText.enabled = false;
		messageText.guiText.text = null;
		messageText.transform.parent = this.transform;
	}

	/// <summary>
	/// Polls the request once per frame and gives up 5 seconds of game time after starting,
	/// disposing the request on timeout.
	/// </summary>
	IEnumerator CheckInternetConnection() {
		WWW www = new WWW("http://www.game-server.example/testconnection.php");
		float timeOut = Time.time + 5f;
		bool connected = true;
		while (!www.isDone && connected) {
			yield return null;
			if (Time.time > timeOut) {
				connected = false;
				print ("timed out");
				www.Dispose();
				break;
			}
		}
		
		// Sets 0 on timeout, on a request error, or when the body is anything other than exactly
		// "connected". The last branch is reached only when there is no error and the body
		// matches, so it sets 1.
		if (!connected) {
			isInternetConnected = 0;
		} else if(www.error != null || www.text != "connected") {
			isInternetConnected = 0;
		} else if(www.error == null || www.text == "connected") {
			isInternetConnected = 1;
		}
	}

	/// <summary>
	/// Marks the check as pending (-1) before starting it, so a reader can tell "not known yet"
	/// apart from a failed check (0).
	/// </summary>
	public void CheckInternet() {
		isInternetConnected = -1;
		StartCoroutine(CheckInternetConnection());
	}

	/// <summary>
	/// Sets every field to its first-launch default, then lets LoadRecords, LoadOptions and
	/// LoadMapButtonStates overwrite whatever PlayerPrefs holds. The arrays must be allocated
	/// before those loads run.
	/// </summary>
	public void InitGame() {

		// a fresh launch opens the title screen
		titleScreenCurrentScreen = 0;
	
		//check for proper internet access
		CheckInternet();

		playerName=null;

		if (PlayerPrefs.HasKey ("Player Name")) {
			playerName = PlayerPrefs.GetString("Player Name");
		}

		soundClick.volume = 0.5f;

		// Two modes by 55 levels, enough for the 50 Gran Turismo levels and suites that start up
		// to level 51.
		records = new float[2,55];// in the following order: (Game Mode) gt:0,  suite survival:1  | (Level N)
		recordsSaved = new float[2,55];// Saved copies of these
		                             
		currentPalette = PALETTE_TRAFFIC;
		paletteUnlocked[PALETTE_TRAFFIC] = true;
		paletteUnlocked[PALETTE_MIAMI_VICE] = true;
		paletteUnlocked[PALETTE_HEATMAP] = false;
		paletteUnlocked[PALETTE_RED_ALERT] = false;

		playMusic = true;
		playSounds = true;

		showSplitTimes = true;
		showSplitDeltas =true;

		// enable in-game instructions
		displayInstructions = true;

		attemptsCount=0;
		displayedReviewLink = false;
		
		mapButtonAnimationCount = 0;

		// There are 12 map buttons, indices 0 to 11. Index 10 is Les Batards, 11 is the Gran
		// Turismo button (the final stage), and 0 to 9 are suites.
		mapButtonState = new int[12];
		mapButtonNewState = new int[12];
		mapButtonLockCount = new int[12];
		
		// Every button starts hidden and needs one path opening. Button 0 is the exception below:
		// it is playable from the start.
		for (int i = 0; i < 12; i ++) {
			mapButtonLockCount[i] = 1;
			mapButtonState[i] = MAP_BUTTON_STATE_INVISIBLE;
		}
		
		//hacky, but fixed this way
		mapButtonLockCount[0] = 0;
		mapButtonState[0] = MAP_BUTTON_STATE_UNLOCKED_RED;
		mapButtonNewState[0] = MAP_BUTTON_STATE_UNLOCKED_RED;
		
		// Buttons 4, 7 and 8 are each the target of two paths (4 from mapPathHard[1] and
		// mapPathEasy[2], 7 from [3] and [4], 8 from [4] and [5]), so both paths must be opened to
		// unlock them.
		mapButtonLockCount[4] = 2;
		mapButtonLockCount[7] = 2;
		mapButtonLockCount[8] = 2;


		// Suite s opens mapPathEasy[s] and mapPathHard[s]. For example, suite 1 opens button 3 on
		// a run under highTime and button 4 on a run under lowTime.
		mapPathEasy = new int[6];
		mapPathHard = new int[6];
		
		mapPathEasy[0] = 1;
		mapPathHard[0] = 2;
		
		mapPathEasy[1] = 3;
		mapPathHard[1] = 4;
		
		mapPathEasy[2] = 4;
		mapPathHard[2] = 5;
		
		mapPathEasy[3] = 6;
		mapPathHard[3] = 7;
		
		mapPathEasy[4] = 7;
		mapPathHard[4] = 8;
		
		mapPathEasy[5] = 8;
		mapPathHard[5] = 9;

		mapButtonPathLeftState = new int[6];
		mapButtonPathRightState = new int[6];

		instructionDisplayed = new bool[INSTRUCTION_COUNT];

		// Loading runs after every default is set, so a key missing from PlayerPrefs leaves its
		// default in place.
		LoadRecords ();
		LoadOptions ();
		LoadMapButtonStates ();
		
		// unlock the heatmap palette if the final stage is already on the map
		if (mapButtonState[11] != MAP_BUTTON_STATE_INVISIBLE && !paletteUnlocked[PALETTE_HEATMAP]) {
			paletteUnlocked[PALETTE_HEATMAP] = true;
			PlayerPrefs.SetInt ("Heatmap Palette Unlocked", 1);
		}

		// Unlocks the palette from a stored Gran Turismo time at level 50 between 0 and 600 s; 0
		// is excluded because it means no record. This uses the same 600 s threshold that
		// ReturnToTitle checks after a run.
		if (recordsSaved[0,49] < 600 && recordsSaved[0,49] > 0 && !paletteUnlocked[PALETTE_RED_ALERT]) {
			paletteUnlocked[PALETTE_RED_ALERT]= true;
			PlayerPrefs.SetInt ("Red Alert Palette Unlocked", 1);
		}
		
		// test for snowflake mode
		if (currentPalette == PALETTE_HEATMAP) {
			// Snowflake mode is evaluated only when the heatmap palette is selected. It turns on
			// when the system clock's month and day match fixed values; with any other palette the
			// flag keeps its earlier value.
			if(DateTime.Now.Month == 12) {
				if(DateTime.Now.Day == 25) {
					snowflakeMode=true;
				} else {
					snowflakeMode=false;
				}
			} else {
				snowflakeMode = false;
			}
		}

		// Music is muted through volume rather than by stopping playback, so the title coroutine
		// below still starts the tracks.
		if (!playMusic) {
			musicStart.volume = 0.0f;
			musicLoop.volume = 0.0f;
		} else {
			musicStart.volume = 0.7f;
			musicLoop.volume = 0.7f;
		}
		
		UpdateColors ();

		// CueMusic(0) runs now and playback 0.1 s later.
		StartCoroutine(PlayTitleScreenMusicWithDelay());
	}
	
	IEnumerator PlayTitleScreenMusicWithDelay() {
		CueMusic (0);
		yield return new WaitForSeconds(0.1f);
		PlayCuedMusic ();
	}

	/// <summary>
	/// Each palette assigns all three roles. An index matching no palette keeps the previous
	/// colours, and snowflake mode overrides whichever palette is set.
	/// </summary>
	public void UpdateColors() {
		if (currentPalette == PALETTE_TRAFFIC) {
			gameColor_Green = Color.green;
			gameColor_Yellow = Color.yellow;
			gameColor_Red = Color.red;
		}

		if (currentPalette == PALETTE_MIAMI_VICE) {
			gameColor_Green = Color.cyan;
			gameColor_Yellow = new Color32 (255, 255, 78, 255);
			gameColor_Red = Color.magenta;
		}

		if (currentPalette == PALETTE_HEATMAP) {
			gameColor_Green = new Color32(70,70,255,255);
			gameColor_Yellow = new Color32(255,0,204,255);
			gameColor_Red = new Color32(255,204,34,255);
		}

		if (currentPalette == PALETTE_RED_ALERT) {
			gameColor_Green = new Color32(255,0,0,255);
			gameColor_Yellow = new Color32(210,210,210,255);
			gameColor_Red = new Color32(98,98,98,255);
		}

		if (snowflakeMode) {
			gameColor_Green = new Color32(0,206,255,255);
			gameColor_Yellow = new Color32(115,255,255,255);
			gameColor_Red = new Color32(230,255,255,255);
		}
	}

	/// <summary>
	/// When this is the run's first level at time 0, the level name, time and pause button spawn
	/// off screen and UpdateGUI slides them in. Later levels spawn them directly at their resting
	/// positions.
	/// </summary>
	public void CreateGUITexts() {
		// sliding on of text for beginning of new suites
		if((currentLevel == startLevel) && (currentTime == 0)) {
			levelNameText = Instantiate(BaseGUIText, new Vector2(1.65f, 0.95f), Quaternion.identity) as GameObject;
			timeText = Instantiate(BaseGUIText, new Vector2(-0.65f, 0.95f), Quaternion.identity) as GameObject;
			levelNameTextMoving = true;
			timeTextMoving = true;
		} else {
			levelNameText = Instantiate(BaseGUIText, levelNameTextPos, Quaternion.identity) as GameObject;
			timeText = Instantiate(BaseGUIText, timeTextPos, Quaternion.identity) as GameObject;
			levelNameTextMoving = false;
			timeTextMoving = false;
		}

		// Convert currentlevel into human coords
		int gameTier = ((currentLevel-1)/5) + 65;
		int gameLevel = ((currentLevel-1)%5)+1;

		string showLevel = string.Format("{0}-{1}", (char)gameTier, gameLevel);
		
		// Display CurrentLevel (sucky)
		levelNameText.guiText.text = showLevel;
		levelNameText.guiText.anchor = TextAnchor.MiddleRight;
		levelNameText.guiText.fontSize = Screen.width / 11;
		levelNameText.guiText.color = Color.white;

		// Create the time text
		timeText.guiText.text = " ";
		timeText.guiText.fontSize = Screen.width / 11;
		timeText.guiText.color = Color.white;

		// Create (and hide) the text to show split times
		splitText = Instantiate(BaseGUIText, new Vector2(-0.5f, 0.9f), Quaternion.identity) as GameObject;
		splitText.guiText.text = "MOOO";
		splitText.guiText.fontSize = Screen.width / 18;
		splitText.guiText.enabled = false;
			
		// Create (and hide) the text to show delta split times
		splitDeltaText = Instantiate(BaseGUIText, new Vector2(1.5f, 0.9f), Quaternion.identity) as GameObject;
		splitDeltaText.guiText.text = "MOOO";
		splitDeltaText.guiText.fontSize = Screen.width / 18;
		splitDeltaText.guiText.enabled = false;
		splitDeltaText.guiText.anchor = TextAnchor.MiddleRight;
		
		// display instructional labels
		if (tutorialMode) {
			timeText.guiText.enabled=false;
		}

		// The bottom-right viewport corner is converted to world space and moved 2 units inward on
		// each axis. The sliding version starts 7 units further right.
		pauseButtonPos = new Vector3 (1.0f, 0.0f, 0.0f);
		pauseButtonPos = Camera.main.ViewportToWorldPoint(pauseButtonPos);
		pauseButtonPos.z = -1.0f;
		pauseButtonPos.x -= 2.0f;
		pauseButtonPos.y += 2.0f;
		
		if((currentLevel == startLevel) && (currentTime == 0)) {
			pauseButton = Instantiate (pauseButtonPrefab, new Vector3 (pauseButtonPos.x+7f, pauseButtonPos.y, pauseButtonPos.z), Quaternion.identity) as GameObject;
			pauseButtonMoving = true;
		} else {
			pauseButton = Instantiate (pauseButtonPrefab, pauseButtonPos, Quaternion.identity) as GameObject;
			pauseButtonMoving = false;		
		}
		pauseButton.name = "PauseButton";
		if (tutorialMode) {
			pauseButton.SetActive(false);
		}		
	}

	/// <summary>
	/// The coroutine is started by name so StopCoroutine("FlashTime") can stop it; stopping by
	/// string in Unity only works on coroutines started by string.
	/// </summary>
	public void FlashTimeText(Color flashColor) {
		textFlashColor = flashColor;
		StartCoroutine("FlashTime");
	}

	// Called to stop running text when beginning next level
	public void StopFlashTimeText() {
		// Restores a steady white, visible time, because FlashTime may have been stopped on its
		// hidden or coloured phase.
		StopCoroutine("FlashTime");
		timeText.guiText.color = Color.white;
		timeText.guiText.enabled = true;
	}

	/// <summary>
	/// The clock only updates while currentLevel is at most lastLevel, so the final time stays
	/// frozen after the last level.
	/// </summary>
	void UpdateGUI() {
		// Update level time
		if (levelMaster && ( currentLevel <= lastLevel )) {
			if (!levelMaster.gamePaused) {
				// Splits seconds into minutes and a remainder: 125.5 s gives 2 minutes and 5.5 s,
				// shown as "02:05.50".
				int minutes = Mathf.FloorToInt(levelMaster.currentTime / 60.0F);
				float seconds = levelMaster.currentTime - (minutes * 60);
				string showTime = string.Format("{0:00}:{1:00.00}", minutes, seconds);
				
				timeText.guiText.text = showTime;
			} else {
				timeText.guiText.text = "GAME PAUSED";
			}
		}
		
		// Update text positioning (yucky)
		if(timeTextMoving) {
			// Each label moves 1.5 viewport widths per second until it passes its target, then
			// snaps there. The time text travels from -0.65 to 0.025, which takes about 0.45 s.
			if(timeText.transform.position.x < timeTextPos.x) {
				timeText.transform.Translate(Vector3.right * Time.deltaTime * 1.5f);
			} else {
				timeText.transform.position = timeTextPos;
				timeTextMoving = false;
			}
		}
		
		if(levelNameTextMoving) {
			if(levelNameText.transform.position.x > levelNameTextPos.x) {
				levelNameText.transform.Translate(Vector3.left * Time.deltaTime * 1.5f);
			} else {
				levelNameText.transform.position = levelNameTextPos;
				levelNameTextMoving = false;
			}
		}
		
		// same for split times
		if(splitTextMoving) {
			if(splitText.transform.position.x < splitTextPos.x) {
				splitText.transform.Translate(Vector3.right * Time.deltaTime * 1.5f);
			} else {
				splitText.transform.position = splitTextPos;
				splitTextMoving = false;
			}
		}
		
		if(splitDeltaTextMoving) {
			if(splitDeltaText.transform.position.x > splitDeltaTextPos.x) {
				splitDeltaText.transform.Translate(Vector3.left * Time.deltaTime * 1.5f);
			} else {
				splitDeltaText.transform.position = splitDeltaTextPos;
				splitDeltaTextMoving = false;
			}
		}
		
		// The pause button is in world space and moves 15 units per second over its 7-unit offset,
		// just under half a second.
		if((pauseButton) && (pauseButtonMoving)) {
			if(pauseButton.transform.position.x > pauseButtonPos.x) {
				pauseButton.transform.Translate(Vector3.left * Time.deltaTime * 15.0f);
			} else {
				pauseButton.transform.position = pauseButtonPos;
				pauseButtonMoving = false;
			}
		}
	}

	// post level analytics
	IEnumerator PostLevelAnalytics(string didTheyFinish) {
		// The hash is the MD5 of playerName followed by secretKey, sent alongside the values so
		// the request can be matched to the key. FPS values are only filled in on debug runs,
		// inside EndLevel.
		string hash = Utility.Md5Sum(playerName + secretKey);
		
		string post_url = addLevelAnalyticsURL + "?name=" + WWW.EscapeURL(playerName)+ "&devicemodel=" 
			+ WWW.EscapeURL(SystemInfo.deviceModel)+ "&levelname=" + WWW.EscapeURL(Application.loadedLevelName)
			+ "&completed=" + WWW.EscapeURL(didTheyFinish) + "&deaths=" + analyticsDeathCount
			+ "&timeused=" + analyticsAbsoluteTime + "&lowfps=" + analyticsLowFPS 
			+ "&avgfps=" + analyticsAvgFPS + "&maxdist=" + analyticsMaxDistance 
			+ "&disttraveled=" + analyticsDistanceTraveled + "&hash=" + hash;
		
		WWW hs_post = new WWW(post_url);
		yield return hs_post;
		if(hs_post.error != null) {
			print("There was an error posting analytics " + hs_post.error);
		}
	}

	// post suite analytics
	IEnumerator PostSuiteAnalytics(string enterExit) {
		// The suite label is the stage name prefixed by the event word ("Enter", "Restart",
		// "Finish" or "Quit"). It posts the run's total deaths rather than the per-level count.
		string hash = Utility.Md5Sum(playerName + secretKey);
		string levelString = enterExit + " " + nameOfCurrentLevel;
		
		// delay to ensure level time is captured
		yield return new WaitForSeconds(1.0f);
		
		// The time is read after the one-second wait. A LevelMaster's own clock is used when one
		// exists; otherwise currentTime, the last value copied here, is used.
		float timeToSave;
		
		if (levelMaster) {
			timeToSave = levelMaster.currentTime;
		} else {
			timeToSave = currentTime;
		}
		
		string post_url =  addLevelAnalyticsURL + "?name=" + WWW.EscapeURL(playerName)+ "&devicemodel="
			+ WWW.EscapeURL(SystemInfo.deviceModel)+ "&levelname=" + WWW.EscapeURL(levelString) 
			+ "&completed=" + "&deaths=" + analyticsTotalDeathCount
			+ "&timeused=" + timeToSave + "&hash=" + hash;
		
		WWW hs_post = new WWW(post_url);

		yield return hs_post;
		
		if(hs_post.error != null) {
			print("There was an error posting analytics " + hs_post.error);
		}
	}

	// A method to display information to the player
	public void DisplayMessage(String displayText, float disappearTime, float delayTime) {
		messageText.guiText.text = displayText;
		messageText.guiText.fontSize = Screen.width / 17;

		// A disappear time of 0 or less makes the message persistent: the timer still runs for a
		// nominal 1 s, but Update never clears the text.
		if (disappearTime > 0) {
			messageTextDisappears=true;
			messageTextDisappearTime = disappearTime;
		} else {
			messageTextDisappears=false;
			messageTextDisappearTime = 1.0f;
		}
		
		// The timer covers the delay plus the visible time. DisplayMessage(text, 5, 2) sets it to
		// 7: Update keeps the text hidden while it is above 5, shows it for the last 5 s, then
		// clears it.
		messageTextTimer = messageTextDisappearTime;
		messageTextDelayTime = delayTime;
		messageTextTimer += delayTime;
		
		messageText.guiText.color = Color.white;
		// With no delay the text appears at once; otherwise Update enables it when the timer drops
		// to the disappear time.
		if (delayTime == 0f) {
			messageText.guiText.enabled=true;
		}
	}

	public void DisplayMessageSmall(String displayText, float disappearTime, float delayTime) {
		// implement a way to introduce a '\n' every 50 characters;
		for (int i = 1; i*50 < displayText.Length; i ++) {
			// Each insert lengthens the string by one, so later breaks shift. A 120-character text
			// becomes lines of 50, 49 and 21 characters.
			displayText = displayText.Insert(i*50,"\n");
		}
		messageText.guiText.fontSize = Screen.width / 30;
		messageText.guiText.text = displayText;

		if (disappearTime > 0) {
			messageTextDisappears=true;
			messageTextDisappearTime = disappearTime;
		} else {
			messageTextDisappears=false;
			messageTextDisappearTime = 1.0f;
		}
		
		messageTextTimer = messageTextDisappearTime;
		messageTextDelayTime = delayTime;
		messageTextTimer += delayTime;
		
		messageText.guiText.color = Color.white;
		if (delayTime == 0f) {
			messageText.guiText.enabled=true;
		}
	}

	//Called by earlier message instruction boxes to begin faster fade out
	public void DestroyMessage() {
		// Shortens the remaining time to 0.1 s so the message ends with its white closing flash. A
		// persistent message stays on screen, since Update clears only messages marked to
		// disappear.
		if (messageTextTimer > 0.1F) {
			messageTextTimer = 0.1F;
			messageText.guiText.color = Color.white;
		}
	}

	public void DestroyMessageInstantly() {
		// A zero timer also stops Update's countdown block from touching the text again.
		messageTextTimer = 0.0F;
		messageText.guiText.enabled = false;
		messageText.guiText.text = null;
	}

	/// <summary>
	/// Alternates every 0.1 s between white and textFlashColor until stopped by name. The null
	/// checks let it keep running while no time text exists.
	/// </summary>
	IEnumerator FlashTime() {
		while (true) {
			if (timeText != null) {
				timeText.guiText.color = Color.white;
				timeText.guiText.enabled=true;
			}
			yield return new WaitForSeconds(.1f);
			if (timeText != null) {
				timeText.guiText.color = textFlashColor;
				// Black is treated as "blink": the text is hidden on alternate phases instead of
				// being tinted black.
				if (textFlashColor == Color.black) {
					timeText.guiText.enabled=false;
				}
			}
			yield return new WaitForSeconds(.1f);
		}
		
	}

	// Should only reference this instead of calling Startgame()
	public void StartGameAfterMapScroll(int selectedMode, int startingLevel, float startTime) {
		// A positive startTime marks the start from the map: music fades at 1 volume unit per
		// second (0.7 fades in 0.7 s), and Update drops the camera. RestartSuite passes 0 and
		// skips both.
		if (startTime > 0) {
			StartCoroutine(FadeMusic (1.0f));
			dropCamera = true;
			if (playSounds) {
				audio.Play();
			}
		}
		StartCoroutine(StartGame(selectedMode, startingLevel, startTime));
	}

	// this starts the suite and begins music
	IEnumerator StartGame(int selectedMode, int startingLevel, float startTime) {

		// Clears any message at once and resets the run's analytics counters before a level loads.
		DestroyMessageInstantly();

		// reset analytics
		analyticsTotalDeathCount = 0;
		analyticsDeathCount = 0;
		analyticsAbsoluteTime = 0;
		
		// set the Gameplay mode
		gameMode = selectedMode;
		currentTime = 0;
		tutorialMode = false;

		if(!debugMode) {
			// Analytics
			StartCoroutine(PostSuiteAnalytics("Enter"));				
		}
		
		// Gran Turismo Mode OR 
		// run down the list of levels
		if (gameMode == 0) {
			// Gran Turismo always runs levels 1 to 50 whatever startingLevel is.
			currentLevel = 1;
			lastLevel = 50;
			highTime = TIME_GT_HIGH;
			lowTime = TIME_GT_LOW;
		}

		// Suite survival OR
		if (gameMode == 1) {
			// A suite covers five consecutive levels: starting at 11 runs 11 to 15.
			currentLevel = startingLevel;
			lastLevel = startingLevel + 4;
			highTime = TIME_SUITE_HIGH;
			lowTime = TIME_SUITE_LOW;
		}

		// In game tutorial mode
		if (gameMode == 2) {
			// Tutorial runs set no time limits and never change the music.
			currentLevel = startingLevel;
			lastLevel = startingLevel + 4;
			tutorialMode = true;
		}

		// Recorded here because currentLevel advances during the run, while StoreRecords,
		// UnlockSuites and RestartSuite need the first level.
		startLevel = currentLevel;

		//delay music to allow for level loading
		yield return new WaitForSeconds (startTime);
		
		if (gameMode != 2) {
			// Cues the current suite's track after the first wait and plays it after the second,
			// so a start from the map spends 2 × startTime before the level scene loads. Starting
			// at level 6 cues 6 / 5 + 1 = 2.
			CueMusic(currentLevel/5 + 1);
		}

		//delay music to allow for level loading
		yield return new WaitForSeconds (startTime);
		
		//load and play suite music
		if (gameMode != 2) {
			musicStart.Stop();
			musicLoop.Stop();
			PlayCuedMusic ();
		}

		// The level number is the scene build index.
		Application.LoadLevel (currentLevel);
		onTitleScreen = false;

		dropCamera = false;

	}

	// Display Split times
	// (I don't understand why I have to go through these steps, but they crash otherwise)
	public void DisplaySplitTimes() {
		// only display splits if a record is already recorded for this level
		if (recordsSaved[gameMode,currentLevel-1] > 0) {
			// Splits appear only against an existing record for this level. A split of exactly 0
			// counts as a gain and shows green "-00:00.00".
			if (showSplitTimes) {
				//Split time
				if (splitTime>0) {
					// Slower than the record shows red with "+": a record of 60.0 against 62.5
					// gives "+00:02.50".
					splitText.guiText.color = gameColor_Red;
					int minutes = Mathf.FloorToInt(splitTime / 60.0F);
					float seconds = splitTime - (minutes * 60);
					splitText.guiText.text = string.Format("+{0:00}:{1:00.00}", minutes, seconds);
				} else {
					splitText.guiText.color = gameColor_Green;
					int minutes = Mathf.FloorToInt((Mathf.Abs(splitTime)) / 60.0F);
					float seconds = Mathf.Abs(splitTime) - (minutes * 60);
					splitText.guiText.text = string.Format("-{0:00}:{1:00.00}", minutes, seconds);				
				}
				splitText.guiText.enabled = true;
				splitTextMoving = true;
			}
		
		
			// Deltas are skipped on the run's first level, where splitTimeOld still holds the
			// previous run's last split.
			if (showSplitDeltas && currentLevel > startLevel) {
				//Split time
				if (splitTimeCompare>0) {
					// The delta is how much the gap to the record changed on this level. A split
					// going from +2.5 to +1.0 shows green "Δ-00:01.50".
					splitDeltaText.guiText.color = gameColor_Red;
					int minutes = Mathf.FloorToInt(splitTimeCompare / 60.0F);
					float seconds = splitTimeCompare - (minutes * 60);
					splitDeltaText.guiText.text = string.Format("Δ+{0:00}:{1:00.00}", minutes, seconds);
				} else {
					splitDeltaText.guiText.color = gameColor_Green;
					int minutes = Mathf.FloorToInt((Mathf.Abs(splitTimeCompare)) / 60.0F);
					float seconds = Mathf.Abs(splitTimeCompare) - (minutes * 60);
					splitDeltaText.guiText.text = string.Format("Δ-{0:00}:{1:00.00}", minutes, seconds);				
				}
				splitDeltaText.guiText.enabled = true;
				splitDeltaTextMoving = true;
			}
		}
	}

	public void EndLevel() {
		// Don't bother recording records for In-Gameplay tutorial
		if (!tutorialMode) {
			// Stores the level time into this run's records, then derives the split against the
			// saved record and the change from the previous level's split.
			currentTime = levelMaster.currentTime;
			records[gameMode,currentLevel-1] = currentTime;

			splitTimeOld = splitTime;
			splitTime = records[gameMode, currentLevel-1] - recordsSaved[gameMode, currentLevel-1];
			splitTimeCompare = splitTime - splitTimeOld;

			DisplaySplitTimes();
		} else {
			levelNameText.guiText.text = "OK!";
		}
		
		// Starts the 2 s countdown that Update uses to slide the split texts off.
		levelEndTimer = 2.0f;		
		
		// Code for setting time flashing text in in-game time 
		// (if coroutine wasn't used, would have to test if current level != lastLevel to avoid null reference, etc)
		if (timeText.guiText.enabled) {
			// Tutorial runs always flash green. Otherwise the time is compared with this mode's
			// limits; in a suite, 120 s is green, 200 s yellow and 320 s red. No flash happens
			// while the time text is hidden, as it is in tutorial mode.
			if (currentTime < lowTime || tutorialMode) {
				FlashTimeText(gameColor_Green);
			} else if ( currentTime < highTime ) {
				FlashTimeText(gameColor_Yellow);
			} else {
				FlashTimeText(gameColor_Red);
			}
		}

		// In Gran Turismo, ending a suite's fifth level (5, 10, ..., 45, but not 50) fades the
		// music at 0.5 per second. FadeMusic then cues the next suite's track for LoadNextLevel to
		// play.
		if (gameMode == 0 && (currentLevel+1) <= lastLevel && ((currentLevel-1)%5) == 4) {
			StartCoroutine(FadeMusic (0.5f));
		}

		// get data about fps
		if (debugMode) {
			// get the average FPS
			analyticsAvgFPS = hudfps.sumfps / hudfps.sumfpscount;
			// get the lowest FPS
			analyticsLowFPS = hudfps.lowfps;
		}

		// The level is posted as completed; QuitToTitle posts the abandoned level with "NO".
		if (!debugMode) {
			StartCoroutine(PostLevelAnalytics("YES"));	
		}
	}

	public void LoadNextLevel() {

		// Past lastLevel no scene loads; Update sees currentLevel > lastLevel and starts
		// ReturnToTitle.
		currentLevel++;

		// send music switch cue two seconds early to avoid silence
		if (gameMode == 0 && currentLevel <= lastLevel && ((currentLevel-1)%5) == 0) {
			PlayCuedMusic ();
		}
		
		// Stops the flashing before the scene change. The next level's HUD then starts from a
		// clean state.
		if (currentLevel <= lastLevel) {
			StopCoroutine("FlashTime");
			Application.LoadLevel(currentLevel);
			
		}
		
		// Analytics
		analyticsDeathCount=0;
		analyticsAbsoluteTime = 0;
	}

	public void RestartLevel() {
		// Save the current player's time, but don't write it unless they 
		// complete the level
		currentTime = levelMaster.currentTime;
		
		// Analytics
		analyticsDeathCount++;
		// Reloads the same scene. The time copied above carries into the retry because the record
		// is only written in EndLevel.
		analyticsTotalDeathCount++;
		Application.LoadLevel (currentLevel);
	}

	public void RestartSuite() {
		if(!debugMode) {
			// Analytics
			StartCoroutine(PostSuiteAnalytics("Restart"));							
		}
		levelMaster.UnsubscribeParticles();
		// Restarts from startLevel with startTime 0, so there is no fade or camera drop and both
		// waits in StartGame are zero seconds.
		StartGameAfterMapScroll(gameMode, startLevel, 0f);
	}

	/// <summary>
	/// Compares only the last level's time, the run's finishing time, with the stored one. A faster
	/// run, or the first run, saves every level of the run; an equal time does not.
	/// </summary>
	void StoreRecords() {
		// only store if records are better than last level cleared
		newRecord = false;
		if ((records[gameMode, lastLevel-1] < recordsSaved[gameMode, lastLevel-1]) || (recordsSaved[gameMode, lastLevel-1]==0f)) {

			if (gameMode == 0) {
				
				// Gran Turismo saves levels 1 to 50 under keys "Mode 0 Level 1" to "Mode 0 Level
				// 50".
				for (int i = 1; i <= lastLevel; i++) {
					recordsSaved[gameMode,i-1] = records[gameMode,i-1];
					string keyName = "Mode " + gameMode + " Level " + i;
					PlayerPrefs.SetFloat (keyName, recordsSaved[gameMode,i-1]);
				}
			}
			
			if (gameMode == 1) {
				
				// A suite ending at 15 saves levels 11 to 15, the five levels of that run.
				for (int i = lastLevel-(LEVELS_PER_SUITE-1); i <= lastLevel; i++) {
					recordsSaved[gameMode,i-1] = records[gameMode,i-1];
					string keyName = "Mode " + gameMode + " Level " + i;
					PlayerPrefs.SetFloat (keyName, recordsSaved[gameMode,i-1]);
				}
			}
			newRecord = true;
		}
	}

	// Need to run after level win to unlock suites --- necessary since ReturnToTitle Time.Sleep was creating odd issues
	void UnlockSuites() {
		if(gameMode == 0) {
			// Gran Turismo results apply to button 11, the final stage; button 10 depends on the
			// finishing time.
			whichSuite = 11;
			
			// when using fast track
			if (currentTime > 600 && currentTime < lowTime &&
			    mapButtonState[10] == MAP_BUTTON_STATE_INVISIBLE) {
				// A time between 600 s and lowTime (900 s) makes button 10 visible but locked;
				// under 600 s the later check unlocks it red.
				mapButtonNewState[10] = MAP_BUTTON_STATE_VISIBLE_LOCKED;
			}
			
			// yellow
			if (currentTime < highTime && mapButtonState[11] < MAP_BUTTON_STATE_UNLOCKED_YELLOW) {
				// Both checks compare against the loaded state, so a slower run never lowers a
				// colour: under 900 s ends green, because the green check runs last.
				mapButtonNewState[11] = MAP_BUTTON_STATE_UNLOCKED_YELLOW;
			}
			
			// green
			if (currentTime < lowTime && mapButtonState[11] < MAP_BUTTON_STATE_UNLOCKED_GREEN) {
				mapButtonNewState[11] = MAP_BUTTON_STATE_UNLOCKED_GREEN;
			}
			
			// show red
			if (mapButtonState[10] < MAP_BUTTON_STATE_UNLOCKED_RED && currentTime < 600) {
				mapButtonNewState[10] = MAP_BUTTON_STATE_UNLOCKED_RED;
			}

			
		}
		
		if(gameMode == 1) {
			// A suite starting at level 5s+1 maps to suite s: 1 gives 0, 6 gives 1 and 46 gives 9.
			// Only suites 0 to 5 have outgoing paths.
			whichSuite = startLevel / 5;
			
			// if completed a level under faster 5
			if(currentTime < highTime) {
				if (whichSuite < 6) {
					if (mapButtonState[mapPathEasy[whichSuite]] == MAP_BUTTON_STATE_INVISIBLE) {
						mapButtonNewState[mapPathEasy[whichSuite]] = MAP_BUTTON_STATE_VISIBLE_LOCKED;
					}
					// Opening a path decrements the target's lock count and unlocks the target at
					// zero. For example, a first 200 s run of suite 1 unlocks button 3, leaves
					// button 4 locked with a count of 2, and turns suite 1 yellow.
					if (mapButtonLockCount[mapPathEasy[whichSuite]] > 0) {
						mapButtonLockCount[mapPathEasy[whichSuite]] -= 1;
						if (mapButtonLockCount[mapPathEasy[whichSuite]] == 0) {
							mapButtonNewState[mapPathEasy[whichSuite]] = MAP_BUTTON_STATE_UNLOCKED_RED;
						}
						// Repoints the path at the suite's own button, so later fast runs look
						// that button up instead of the target and cannot decrement the target's
						// count again. The path state marks the line as open.
						mapPathEasy[whichSuite] = whichSuite;
						mapButtonPathLeftState[whichSuite] = 1;
					}
					if (mapButtonState[mapPathHard[whichSuite]] == MAP_BUTTON_STATE_INVISIBLE) {
						mapButtonNewState[mapPathHard[whichSuite]] = MAP_BUTTON_STATE_VISIBLE_LOCKED;
					}
				}
				// Only a red suite moves up to yellow, so a green suite is never lowered.
				if(mapButtonState[whichSuite] == MAP_BUTTON_STATE_UNLOCKED_RED) {
					mapButtonNewState[whichSuite] = MAP_BUTTON_STATE_UNLOCKED_YELLOW;
				}
			}
			
			if(currentTime < lowTime) {
				if (whichSuite < 6) {
					// The hard path follows the same rule but needs a run under lowTime.
					if (mapButtonLockCount[mapPathHard[whichSuite]] > 0) {
						mapButtonLockCount[mapPathHard[whichSuite]] -= 1;
						if (mapButtonLockCount[mapPathHard[whichSuite]] == 0) {
							mapButtonNewState[mapPathHard[whichSuite]] = MAP_BUTTON_STATE_UNLOCKED_RED;
						}
						mapPathHard[whichSuite] = whichSuite;
						mapButtonPathRightState[whichSuite] = 1;
					}
				}
				
				// A run under lowTime always sets this suite green.
				mapButtonNewState[whichSuite] = MAP_BUTTON_STATE_UNLOCKED_GREEN;
			}
			
			// if completed a level slower than the high time
			if(currentTime > highTime) {
				// Even a slow run reveals both targets as locked buttons. A time exactly equal to
				// highTime falls into neither branch.
				if (whichSuite < 6) {
					if (mapButtonState[mapPathEasy[whichSuite]] == MAP_BUTTON_STATE_INVISIBLE) {
						mapButtonNewState[mapPathEasy[whichSuite]] = MAP_BUTTON_STATE_VISIBLE_LOCKED;
					}
					if (mapButtonState[mapPathHard[whichSuite]] == MAP_BUTTON_STATE_INVISIBLE) {
						mapButtonNewState[mapPathHard[whichSuite]] = MAP_BUTTON_STATE_VISIBLE_LOCKED;
					}
				}
			}
			
			// unlock the last level and heat map when every level is completed at green
			if(mapButtonState[11] == MAP_BUTTON_STATE_INVISIBLE) {
				bool allLevelsComplete = true;
				for (int i = 0; i < 10; i ++) {
					// A suite counts as green if either its loaded state or the state earned this
					// run is green.
					if (mapButtonState[i] != MAP_BUTTON_STATE_UNLOCKED_GREEN && mapButtonNewState[i] != MAP_BUTTON_STATE_UNLOCKED_GREEN) {
						allLevelsComplete = false;
					}
				}
				if(allLevelsComplete) {
					// Completing every suite at green unlocks the final stage, switches to and
					// unlocks the heatmap palette, and shows a notice after 2 s for 5 s.
					mapButtonNewState[11] = MAP_BUTTON_STATE_UNLOCKED_RED;
					currentPalette = PALETTE_HEATMAP;
					paletteUnlocked[PALETTE_HEATMAP] = true;
					DisplayMessage("NEW PALETTE UNLOCKED\n(SEE OPTIONS SCREEN)",5f,2f);
					PlayerPrefs.SetInt ("Heatmap Palette Unlocked", 1);
					UpdateColors();
				}
			}
		}
		
		// Counts every finished, non-tutorial run, then saves map state and options (including
		// this counter) right away.
		attemptsCount ++;
		
		SaveMapButtonStates ();
		SaveOptions();
	}

	/// <summary>
	/// Removes every key this class writes: options, 12 × 2 button keys, 6 × 4 path keys, 2 × 55
	/// record keys and one flag per instruction. Fields in memory keep their values until InitGame
	/// reloads.
	/// </summary>
	public void ClearUserData() {
		PlayerPrefs.DeleteKey ("Player Name");
		PlayerPrefs.DeleteKey ("Current Palette");
		PlayerPrefs.DeleteKey ("Heatmap Palette Unlocked");
		PlayerPrefs.DeleteKey ("Red Alert Palette Unlocked");
		PlayerPrefs.DeleteKey ("Play Music");
		PlayerPrefs.DeleteKey ("Play Sounds");
		PlayerPrefs.DeleteKey ("Show Split Times");
		PlayerPrefs.DeleteKey ("Show Split Deltas");
		PlayerPrefs.DeleteKey ("Display Instructions");
		PlayerPrefs.DeleteKey ("Drag Speed");
		PlayerPrefs.DeleteKey ("Attempt Counter");
		PlayerPrefs.DeleteKey ("Displayed Review Link");
		
		
		// Delete the map states
		for (int i = 0; i < 12; i ++) {
			// Key names must match those used by SaveMapButtonStates and LoadMapButtonStates
			// exactly.
			string keyName = "Button State " + i;
			PlayerPrefs.DeleteKey (keyName);
			keyName = "Button Lock Count " + i;
			PlayerPrefs.DeleteKey (keyName);
		}
		for (int i = 0; i < 6; i ++) {
			string keyName = "Left Path State " + i;
			PlayerPrefs.DeleteKey (keyName);
			keyName = "Right Path State " + i;
			PlayerPrefs.DeleteKey (keyName);
			keyName = "Map Path Easy " + i;
			PlayerPrefs.DeleteKey (keyName);
			keyName = "Map Path Hard " + i;
			PlayerPrefs.DeleteKey (keyName);
		}
		
		// Delete the records for both modes
		for (int i = 0; i < 2; i ++) {
			for(int j = 0; j < 55; j ++) {
				string keyName = "Mode " + i + " Level " + (j+1);
				PlayerPrefs.DeleteKey (keyName);
			}
		}
		
		// Delete the instruction flags
		for (int i = 0; i < instructionDisplayed.Length; i ++) {
			string keyName = "Inline Instruction " + i;
			PlayerPrefs.DeleteKey (keyName);
		}
	}

	/// <summary>
	/// Writes the newly earned states, not the loaded ones.
	/// </summary>
	void SaveMapButtonStates() {

		// Save the map states
		for (int i = 0; i < 12; i ++) {
			string keyName = "Button State " + i;
			PlayerPrefs.SetInt (keyName, mapButtonNewState[i]);
			keyName = "Button Lock Count " + i;
			PlayerPrefs.SetInt (keyName, mapButtonLockCount[i]);
		}
		for (int i = 0; i < 6; i ++) {
			string keyName = "Left Path State " + i;
			// Open paths are stored as MAP_BUTTON_STATE_UNLOCKED_RED (2) and closed ones as 0.
			// After loading, the value 2 still passes the "> 0" checks in UnlockSuites.
			if (mapButtonPathLeftState[i] > 0) {
				PlayerPrefs.SetInt(keyName, MAP_BUTTON_STATE_UNLOCKED_RED);
			} else {
				PlayerPrefs.SetInt (keyName, MAP_BUTTON_STATE_INVISIBLE);
			}
			keyName = "Right Path State " + i;
			if (mapButtonPathRightState[i] > 0) {
				PlayerPrefs.SetInt(keyName, MAP_BUTTON_STATE_UNLOCKED_RED);
			} else {
				PlayerPrefs.SetInt (keyName, MAP_BUTTON_STATE_INVISIBLE);
			}
			keyName = "Map Path Easy " + i;
			PlayerPrefs.SetInt (keyName, mapPathEasy[i]);
			keyName = "Map Path Hard " + i;
			PlayerPrefs.SetInt (keyName, mapPathHard[i]);
		}
	}

	/// <summary>
	/// Only keys that exist override the InitGame defaults. A loaded button state is copied into
	/// both arrays, so a run compares against it and starts from it.
	/// </summary>
	void LoadMapButtonStates() {
		for (int i = 0; i < 12; i ++) {
			string keyName = "Button State " + i;
			if (PlayerPrefs.HasKey(keyName)) {
				mapButtonState[i] = PlayerPrefs.GetInt(keyName);
				mapButtonNewState[i] = mapButtonState[i];
			}
			keyName = "Button Lock Count " + i;
			if (PlayerPrefs.HasKey(keyName)) {
				mapButtonLockCount[i] = PlayerPrefs.GetInt(keyName);
			}
		}
		for (int i = 0; i < 6; i ++) {
			string keyName = "Left Path State " + i;
			if (PlayerPrefs.HasKey(keyName)) {
				mapButtonPathLeftState[i] = PlayerPrefs.GetInt(keyName);
			}
			keyName = "Right Path State " + i;
			if (PlayerPrefs.HasKey(keyName)) {
				mapButtonPathRightState[i] = PlayerPrefs.GetInt(keyName);
			}
			keyName = "Map Path Easy " + i;
			if (PlayerPrefs.HasKey(keyName)) {
				mapPathEasy[i] = PlayerPrefs.GetInt(keyName);
			}
			keyName = "Map Path Hard " + i;
			if (PlayerPrefs.HasKey(keyName)) {
				mapPathHard[i] = PlayerPrefs.GetInt(keyName);
			}
		}
	}

	/// <summary>
	/// A missing key becomes 0, the "no record" value that DisplaySplitTimes, StoreRecords and
	/// InitGame test for.
	/// </summary>
	void LoadRecords() {
		// Load all saved records, if they exist
		for (int i = 0; i < 2; i ++) {
			for(int j = 0; j < 55; j ++) {
				string keyName = "Mode " + i + " Level " + (j+1);
				if (PlayerPrefs.HasKey(keyName)) {
					recordsSaved[i,j] = PlayerPrefs.GetFloat(keyName);
				} else {
					recordsSaved[i,j] = 0f;
				}
			}
		}
	}

	// stored options
	public void SaveOptions() {
		// Booleans are stored as 1 or 0, which LoadOptions compares with 1.
		PlayerPrefs.SetInt("Current Palette",currentPalette);
		if (paletteUnlocked[PALETTE_HEATMAP]) {
			PlayerPrefs.SetInt ("Heatmap Palette Unlocked", 1);
		} else {
			PlayerPrefs.SetInt ("Heatmap Palette Unlocked", 0);
		}
		if (paletteUnlocked[PALETTE_RED_ALERT]) {
			PlayerPrefs.SetInt ("Red Alert Palette Unlocked", 1);
		} else {
			PlayerPrefs.SetInt ("Red Alert Palette Unlocked", 0);
		}

		if (playMusic) {
			PlayerPrefs.SetInt("Play Music",1);
		} else {
			PlayerPrefs.SetInt("Play Music",0);
		}
		if (playSounds) {
			PlayerPrefs.SetInt ("Play Sounds", 1);
		} else {
			PlayerPrefs.SetInt ("Play Sounds", 0);
		}

		if (showSplitTimes) {
			PlayerPrefs.SetInt ("Show Split Times", 1);
		} else {
			PlayerPrefs.SetInt ("Show Split Times", 0);
		}
		if (showSplitDeltas) {
			PlayerPrefs.SetInt ("Show Split Deltas", 1);
		} else {
			PlayerPrefs.SetInt ("Show Split Deltas", 0);
		}
	
		if (displayInstructions) {
			PlayerPrefs.SetInt ("Display Instructions", 1);
		} else {
			PlayerPrefs.SetInt ("Display Instructions", 0);
		}
		PlayerPrefs.SetFloat ("Drag Speed", touchSensitivity);

		// Persisting data
		PlayerPrefs.SetInt ("Attempt Counter", attemptsCount);
		if(displayedReviewLink) {
			PlayerPrefs.SetInt("Displayed Review Link",1);
		} else {
			PlayerPrefs.SetInt("Displayed Review Link",0);
		}
	
		// store if an instructional popup has been displayed to the player
		for (int i = 0; i < instructionDisplayed.Length; i++) {
			string instructionName = "Inline Instruction " + i;
			if(instructionDisplayed[i] == true) {
				PlayerPrefs.SetInt(instructionName, 1);
			} else {
				PlayerPrefs.SetInt(instructionName, 0);
			}
		}
	}

	// load options
	void LoadOptions() {
		
		// The "Current Palette" key serves as the marker that options were ever saved. Without it
		// every option keeps its InitGame default, and touchSensitivity keeps its serialized
		// value.
		if (PlayerPrefs.HasKey("Current Palette")) {
			
			currentPalette = PlayerPrefs.GetInt("Current Palette");
			
			if (PlayerPrefs.GetInt("Red Alert Palette Unlocked") == 1) {
				paletteUnlocked[PALETTE_RED_ALERT]= true;
			} else {
				paletteUnlocked[PALETTE_RED_ALERT]= false;
			}
			if (PlayerPrefs.GetInt("Heatmap Palette Unlocked") == 1) {
				paletteUnlocked[PALETTE_HEATMAP]= true;
			} else {
				paletteUnlocked[PALETTE_HEATMAP]= false;
			}
			
			
			
			if (PlayerPrefs.GetInt("Play Music") == 1) {
				playMusic = true;
			} else {
				playMusic = false;
			}
			if (PlayerPrefs.GetInt("Play Sounds") == 1) {
				playSounds = true;
			} else {
				playSounds = false;
			}
			
			if (PlayerPrefs.GetInt("Show Split Times") == 1) {
				showSplitTimes = true;
			} else {
				showSplitTimes = false;
			}
			if (PlayerPrefs.GetInt("Show Split Deltas") == 1) {
				showSplitDeltas = true;
			} else {
				showSplitDeltas = false;
			}
			
			if (PlayerPrefs.GetInt("Display Instructions") == 1) {
				displayInstructions = true;
			} else {
				displayInstructions = false;
			}
			
			touchSensitivity = PlayerPrefs.GetFloat("Drag Speed");
			
			// Falls back to the current counter when the key is missing.
			attemptsCount = PlayerPrefs.GetInt("Attempt Counter",attemptsCount);
			
			if(PlayerPrefs.GetInt("Displayed Review Link")==1) {
				displayedReviewLink = true;
			} else {
				displayedReviewLink = false;
			}
		}
		
		// Instruction flags load independently of the marker; a missing key reads as 0, meaning
		// not yet shown.
		for (int i = 0; i < instructionDisplayed.Length; i ++) {
			string instructionName = "Inline Instruction " + i;
			if ( PlayerPrefs.GetInt(instructionName)==1) {
				instructionDisplayed[i] = true;
			} else {
				instructionDisplayed[i]=false;
			}
		}
	}

	/// <summary>
	/// Lowers both sources by howfast per second until the loop volume reaches zero, then stops
	/// them and restores the starting volume. At 0.7 and 0.4 per second this takes 1.75 s. A muted
	/// source (volume 0) ends at once.
	/// </summary>
	IEnumerator FadeMusic(float howfast) {
		float savedVolume = musicLoop.volume;
		while (musicLoop.volume > 0f) {
			musicStart.volume -= Time.deltaTime * howfast;
			musicLoop.volume -= Time.deltaTime * howfast;
			yield return null;
		}
		// try to adjust for the gap to stop the music in Gran Turismo
		if ((currentLevel+1) <= lastLevel && ((currentLevel-1)%5) == 4) {
			CueMusic(currentLevel/5 + 1);
		}
		musicStart.Stop();
		musicLoop.Stop();
		musicStart.volume = savedVolume;
		musicLoop.volume = savedVolume;
	}

	IEnumerator ReturnToTitle() {
		// Set before the first yield so Update's end-of-run check fails from the next frame and
		// this coroutine starts only once.
		onTitleScreen = true;

		if (!tutorialMode) {
			// Records and unlocks are applied only to non-tutorial runs.
			StoreRecords ();
			UnlockSuites ();

			// The fade (1.75 s at volume 0.7) finishes inside the 2 s wait below, before the cued
			// title track plays.
			StartCoroutine(FadeMusic (0.4f));
			CueMusic (0);
		}
		if (!debugMode) {
			// Analytics
			StartCoroutine(PostSuiteAnalytics("Finish"));				
		}
		
		// Reset level for menu
		
		levelEndTimer = 2.0f;
		
		// currentLevel 0 makes Update slide the HUD labels and pause button off during the 2 s
		// levelEndTimer.
		mapButtonAnimationCount = 0;
		
		// wait to fade music
		currentLevel = 0;
		
		float waitTime = 2.0F;
		if (debugMode && Input.GetKey ("a")) {
			waitTime = 0.1F;
		}
		yield return new WaitForSeconds(waitTime);

		// Stop the timer from a running clock
		StopCoroutine("FlashTime");

		// If new, unlock Red Alert Palette if the player beats Gran Turismo mode in under ten minutes
		if (gameMode == 0) {
			// A Gran Turismo run under 600 s unlocks Red Alert once, switching to it and applying
			// its colours.
			if(currentTime < 600.0F && !paletteUnlocked[PALETTE_RED_ALERT]) {
				currentPalette = PALETTE_RED_ALERT;
				paletteUnlocked[PALETTE_RED_ALERT] = true;
				PlayerPrefs.SetInt ("Red Alert Palette Unlocked", 1);
				UpdateColors ();
			}
		}
		
		if (playerName == null) {
			// Re-tests connectivity when no player name is stored. isInternetConnected is not
			// reset to -1 here, so it keeps its previous value until this check finishes.
			StartCoroutine(CheckInternetConnection());
		}

		// Returning from a run opens title screen 2 rather than 0, the screen a fresh launch
		// shows.
		titleScreenCurrentScreen = 2;
		DestroyMessageInstantly();
		
		if (!tutorialMode) {
			PlayCuedMusic ();
		}
		
		Application.LoadLevel (Application.levelCount-1);
	}

	/// <summary>
	/// Abandons the run without storing records or unlocks. It posts the level as not completed and
	/// the suite as "Quit", then switches straight to the title music.
	/// </summary>
	public void QuitToTitle() {
		// Destroy in-game text
		timeText.guiText.enabled=false;
		levelNameText.guiText.enabled=false;
		if(!debugMode) {
			// Analytics
			StartCoroutine(PostLevelAnalytics("NO"));
			StartCoroutine(PostSuiteAnalytics("Quit"));			
		}
		levelMaster.UnsubscribeParticles();
		// Parks the pause menu back at the off-screen spot where Awake created it.
		pauseMenuButtons.transform.position = new Vector3(0.0f, 100f, 30f);
		
		// Reset level for menu
		currentLevel = 0;
		nameOfCurrentLevel = null;
		titleScreenCurrentScreen = 2;
		musicStart.Stop();
		musicLoop.Stop();
		CueMusic (0);
		PlayCuedMusic ();		
		onTitleScreen = true;
		// currentLevel 0 with onTitleScreen true keeps Update from starting ReturnToTitle.
		Application.LoadLevel (Application.levelCount-1);
	}

	public void UnpauseGame() {
		// Pause and unpause are delegated to the current LevelMaster and ignored while none is
		// held.
		if (levelMaster != null) {
			levelMaster.UnpauseGame();
		}
	}

	public void PauseGame() {
		if (levelMaster != null) {
			levelMaster.PauseGame();
			DestroyMessage();
		}
	}

	/// <summary>
	/// Changes only the new states, which SaveMapButtonStates persists after the next finished run.
	/// </summary>
	public void UnlockAllSuites() {
		for (int i = 0; i <mapButtonState.Length; i++) {
			mapButtonNewState[i] = MAP_BUTTON_STATE_UNLOCKED_YELLOW;
		}
	}

	public void SwitchStageSelectAndRecords() {
		
		// Opening the records view marks that instruction as seen, and shows the "touch a record"
		// hint once, after 1 s, for 5 s. Leaving the view shortens any message still on screen.
		if(!onRecordsScreen) { 
			onRecordsScreen = true;
			instructionDisplayed[INSTRUCTION_CHECK_RECORDS] = true;
			if (!instructionDisplayed[INSTRUCTION_TOUCH_RECORDS]) {
				DisplayMessage("TOUCH A RECORD TO\nSEE HOW YOU RANK",5.0f,1.0f);
				instructionDisplayed[INSTRUCTION_TOUCH_RECORDS] = true;
			}
		} else {
			onRecordsScreen = false;
			DestroyMessage();
		}
	}

	// Main Game loop
	void Update() {
		
		// Garbage collect every few frames to limit GC spikes
		if (Time.frameCount % garbageCollectionFrequency == 0) {
			// With a 30-frame interval at 60 fps this forces a collection twice per second.
			System.GC.Collect();
		}
		
		// reduction of opacity of response messages & split time messages
		if (messageTextTimer > 0) {
			messageTextTimer -= Time.deltaTime;
			
			// While the timer is above the disappear time, the message is in its delay period and
			// stays hidden.
			if (messageTextTimer > messageTextDisappearTime) {
				messageText.guiText.enabled = false;
			}else{
				messageText.guiText.enabled=true;
			}
			
			// White for the first 0.1 s after appearing and, for disappearing messages, the last
			// 0.1 s; green in between. A 5 s message is white from 5.0 to 4.9, green to 0.1, then
			// white.
			if (messageTextDisappearTime-messageTextTimer < .1f || (messageTextTimer < .1f && messageTextDisappears)) {
				messageText.guiText.color = Color.white;
			} else {
				messageText.guiText.color = gameColor_Green;
			}
			
			if (messageTextTimer <= 0.0f && messageTextDisappears) {
				messageText.guiText.enabled = false;
				messageText.guiText.text = null;
			}
		}
			
		// Detect new Level Master upon loading new level
		if (!onTitleScreen) {
			// A newly loaded level scene gets its LevelMaster picked up on the first frame it can
			// be found.
			if(levelMaster == null) {
				GameObject levelMasterObject = GameObject.Find("LevelMaster");
				if( levelMasterObject ) {
					levelMaster = levelMasterObject.GetComponent<LevelMaster>();
				}
			}
			
			if(hudfps == null) {
				// The FPS counter is looked up again only in debug mode, the only mode that reads
				// it.
				if (debugMode) {
					hudfps = GameObject.Find("FPScounter").GetComponent<HUDFPS>();
				}
			}
		}
		
		if (!onTitleScreen) {
			// Constantly update GUI time if level master is ON
			UpdateGUI();
		}
			
		// Adjust camera position for title screen animation.
		if (dropCamera) {
			// Moves the camera down 60 units per second while StartGame is waiting; StartGame
			// clears the flag when it loads the level.
			Camera.main.transform.Translate(Vector3.down * Time.deltaTime * 60f);
		}
		
		if (levelEndTimer > 0) {
			// delay for user to recognize GUI updates when level ends
			this.levelEndTimer -= Time.deltaTime;
			
			// The slide-off starts in the last 0.5 s of the 2 s timer, 1.5 s after EndLevel or
			// ReturnToTitle set it.
			if (levelEndTimer < 0.5f) {
				
				// currentLevel is 0 only once a run is over, so the time, level name and pause
				// button leave only then. Between levels only the split texts slide away.
				if(currentLevel == 0) {
					timeText.transform.Translate(Vector3.left * Time.deltaTime * 1.5f);
					levelNameText.transform.Translate(Vector3.right * Time.deltaTime * 1.5f);
					if (pauseButton) {
						pauseButton.transform.Translate(Vector3.right * Time.deltaTime * 20f);
					}
				}
				
				// despite these messages being after EndLevel, not time --- can use these as gameevents
				splitText.transform.Translate(Vector3.left * Time.deltaTime * 1.5f);
				splitDeltaText.transform.Translate(Vector3.right * Time.deltaTime * 1.5f);
				
			} 
		}
		
		// return to title once game has ended
		if (currentLevel > lastLevel && !onTitleScreen) {
			// After the last level, LoadNextLevel has pushed currentLevel past lastLevel, and that
			// triggers the return to the title.
			StartCoroutine(ReturnToTitle());
		}
		
		
		if(debugMode) {
			if (Input.GetKey ("c")) {
				// Debug keys: holding c adds one second to the level clock every frame.
				levelMaster.currentTime++;
			}
			if (Input.GetKey ("b")) {
				UnlockAllSuites();
			}
			if (Input.GetKey ("p")) {
				// Saves the screenshot at 8 times the screen resolution, named with the time since
				// startup.
				Application.CaptureScreenshot("Screenshot-" + Time.realtimeSinceStartup + ".png", 8);
			}
			if (Input.GetKeyDown ("d")) {
				SwitchStageSelectAndRecords();
			}
			if (Input.GetKeyDown ("x")) {
				// Deletes every PlayerPrefs key, including ones this class never writes; fields in
				// memory stay as they are.
				PlayerPrefs.DeleteAll();
			}
		}
	}

}
