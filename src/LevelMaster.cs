using UnityEngine;
using System.Collections;

/// <summary>
/// Per-level controller for the timer, particle counts, pause, tutorial prompts and level
/// completion.
/// </summary>
public class LevelMaster : MonoBehaviour {

    private GameObject background;                          /* A full-screen object that has a PauseBackground material to make the screen go fuzzy when the game is paused */
    private GameObject pauseMenuButtons;                    /* Base GameObject for the pause menu - all the buttons are its children */
    public float currentTime;                               /* Timer */
    public int particleCount;                               /* Total number of particles in the level must be zero to complete the level */
    public int[] particleCountByColor;                      /* Total number of particles of each color in the level */
    public bool displayColorCounts;
    public bool playerDied;                                 /* True if the player died -- just used to insure nothing happens until end of level */
    private GameMaster gameMaster;                          /* GameMaster */
    private Player player;                                  /* Player */
    public bool levelEnding;                                /* True if level is ending -- ensures level Complete only gets called once */
    public bool gamePaused;                                 /* True if the game is paused */
    public bool restartLevelOnUnpause;                      /* True if the level to be restarted upon unpausing */

    public bool tutorialMoveToWin;                          /* True in Tutorial 1 and 2. As long as player moves than evne barely past the level end objective will complete the level */
    public bool tutorialDontTouch;			                /* True in Tutorial 2 */
    public float screenHalfY;                               /* Y position of the top of the screen */
    public float screenHalfX;                               /* X position of the right of the screen */

    public float particleAudioPitch;                        /* Pitch for the collecting particles sound -- gets progressively lower */
    public float particleAudioPitchModifier;                /* Rate that the pitch gets lower */

    public AudioSource soundSwitch;                         /* Sound when the player switches colors */
    public AudioSource soundComplete;                       /* Sound when the level is completed */
    public delegate void SwitchEventHandler();              /* Delegate for mass-destroying particles when the player switches colors. This is done in LevelMaster instead of OOP because it's fast */
    public static event SwitchEventHandler onSwitchColors;  /* Event for mass-destroying particles when the player switches colors */

    void Awake() {
        gameMaster = GameObject.Find("GameMaster").GetComponent<GameMaster>();
        background = GameObject.Find("Background");
        player = GameObject.Find("Player").GetComponent<Player>();
        pauseMenuButtons = GameObject.Find("PauseMenuButtons");
        
        background.transform.position = new Vector3(0, 0, -10);
        background.renderer.enabled = false;

        Camera.main.orthographicSize = gameMaster.orthoCameraSize;
        Camera.main.backgroundColor = new Color(0f, 0f, 0f, 0f); //set clear color

        screenHalfY = Camera.main.orthographicSize;
        // Half-width equals half-height times aspect; size 22 on a 16:9 screen gives about 39.1.
        screenHalfX = screenHalfY / (1f / Camera.main.aspect);
        particleCount = 0;
        particleCountByColor = new int[3];
        soundSwitch.volume = 0.7f;
    }

    void Start() {
        currentTime = gameMaster.currentTime;
        gameMaster.CreateGUITexts();
        gameMaster.textFlashColor = Color.black;

        tutorialMoveToWin = false;
        tutorialDontTouch = false;

        particleAudioPitch = 0.4f;
        particleAudioPitchModifier = 1.05f;

        if (Application.loadedLevelName == "074-tutorial-1") {
            gameMaster.DisplayMessage("THIS ~ IS YOU. TOUCH\nAND DRAG ANYWHERE TO MOVE.", 0, 0);
            gameMaster.levelNameText.guiText.text = "1/5";
            tutorialMoveToWin = true;
        }

        if (Application.loadedLevelName == "075-tutorial-2") {
            gameMaster.DisplayMessage("YOU DON’T NEED TO TOUCH ~\nTO MOVE. TRY TOUCHING AND\nDRAGGING SOMEWHERE ELSE.", 0, 0);
            gameMaster.levelNameText.guiText.text = "2/5";
            tutorialMoveToWin = true;
            tutorialDontTouch = true;
        }

        if (Application.loadedLevelName == "076-tutorial-3") {
            if (gameMaster.currentPalette == GameMaster.PALETTE_TRAFFIC)
                gameMaster.DisplayMessage("COLLECT GREEN PARTICLES\nTO ADVANCE.", 0, 0);
            else 
                gameMaster.DisplayMessage("COLLECT BLUE PARTICLES\nTO ADVANCE.", 0, 0);
            gameMaster.levelNameText.guiText.text = "3/5";
        }

        if (Application.loadedLevelName == "077-tutorial-4") {
            if (gameMaster.currentPalette == GameMaster.PALETTE_TRAFFIC)
                gameMaster.DisplayMessage("IF IT’S NOT GREEN,\nDON’T TOUCH IT.", 0, 0);
            else
                gameMaster.DisplayMessage("IF IT’S NOT BLUE,\nDON’T TOUCH IT.", 0, 0);
            gameMaster.levelNameText.guiText.text = "4/5";
        }

        if (Application.loadedLevelName == "078-tutorial-5") {
            gameMaster.DisplayMessage("THE CLOCK IS TICKING!\nFINISH FAST TO UNLOCK NEW\n\"SUITES\" OF LEVELS.", 0, 0);
            gameMaster.levelNameText.guiText.text = "5/5";
            // The fifth tutorial resets the shared clock so the timed run starts from this level.
            gameMaster.currentTime = 0f;
            currentTime = gameMaster.currentTime;
            gameMaster.timeText.guiText.enabled = true;
        }

        // Each hint appears only on its level and is marked in instructionDisplayed so it shows
        // once.
        if (gameMaster.currentLevel == 1 && !gameMaster.instructionDisplayed[GameMaster.INSTRUCTION_INGAME_FINISH_UNDER_TWO_THIRTY]) {
            gameMaster.DisplayMessage("FINISH 5 LEVELS IN\n2:30 OR LESS TO\nUNLOCK NEW PATHS", 8f, 0);
            gameMaster.instructionDisplayed[GameMaster.INSTRUCTION_INGAME_FINISH_UNDER_TWO_THIRTY] = true;
        }

        if (gameMaster.currentLevel == 6 && !gameMaster.instructionDisplayed[GameMaster.INSTRUCTION_EACH_LEVEL_IS_A_PUZZLE]) {
            gameMaster.DisplayMessage("EACH LEVEL IS A PUZZLE.\nHAVE YOU FOUND THE\nBEST WAY?", 5f, 0);
            gameMaster.instructionDisplayed[GameMaster.INSTRUCTION_EACH_LEVEL_IS_A_PUZZLE] = true;
        }

        if (gameMaster.currentLevel == 9 && !gameMaster.instructionDisplayed[GameMaster.INSTRUCTION_DONT_TOUCH_REMINDER]) {
            gameMaster.DisplayMessage("FINGERS IN THE WAY?\nTRY TO MOVE WITHOUT\nTOUCHING THE ~", 5f, 0);
            gameMaster.instructionDisplayed[GameMaster.INSTRUCTION_DONT_TOUCH_REMINDER] = true;
        }

        if (gameMaster.currentLevel == 11 && !gameMaster.instructionDisplayed[GameMaster.INSTRUCTION_MORE_DANGEROUS]) {
            gameMaster.DisplayMessage("THIS PATH IS MORE\nDANGEROUS", 5f, 0);
            gameMaster.instructionDisplayed[GameMaster.INSTRUCTION_MORE_DANGEROUS] = true;
        }
        // Start always ends through UnpauseGame, which moves the pause menu off-screen and
        // unpauses the player.
        UnpauseGame();
    }

    private void SwitchColors() {
        if (onSwitchColors != null) {
            onSwitchColors();
        }
    }

    IEnumerator CompleteLevel() {

        // Analytics are copied before EndLevel. levelEnding is set before the first yield, so
        // later calls in the same frame or after no longer restart completion or allow pausing.
        gameMaster.analyticsMaxDistance = player.maxTouchDistanceFromPlayer;
        gameMaster.analyticsDistanceTraveled = player.distanceTraveled;
        gameMaster.EndLevel();
        levelEnding = true;
        UnsubscribeParticles();

        if (gameMaster.playSounds) {
            soundComplete.Play();
        }

        float endingDelay = 2f;
        // Holding A in debug mode skips most of the two-second delay.
        if (gameMaster.debugMode && Input.GetKey(KeyCode.A)) {
            endingDelay = 0.01f;
        }
        yield return new WaitForSeconds(endingDelay);

        gameMaster.LoadNextLevel();
    }

    public void PauseGame() {
        if (!levelEnding) {
            gamePaused = true;
            background.renderer.enabled = true;
            pauseMenuButtons.transform.position = new Vector3(0, 0, -11);
        }
    }

    public void UnpauseGame() {
        gamePaused = false;
        soundSwitch.volume = 0.7f;
        pauseMenuButtons.transform.position = new Vector3(0, 100, 30);
        // A restart requested while paused runs now, instead of resuming the player.
        if (restartLevelOnUnpause) {
            restartLevelOnUnpause = false;
            gameMaster.RestartLevel();
        }
        else {
            player.UnpauseGame();
            background.renderer.enabled = false;
        }
    }

    public void UnsubscribeParticles() {
        // Drops every subscriber at once rather than removing handlers one by one.
        onSwitchColors = null; 
    }

    public void RestartLevel() {
        UnsubscribeParticles(); // to prevent exceptions when particles try to remove themselves from the event
        if (!gamePaused) {
            gameMaster.RestartLevel();
        }
        else {
            // While paused, the restart waits until UnpauseGame.
            restartLevelOnUnpause = true; 
        }
    }

    public void IncreaseParticleCount(int color) {
        particleCount++;
        particleCountByColor[color]++;
        // Each added particle moves the modifier toward 1, so 1.05 becomes 1.04925. Levels with
        // more particles get a smaller pitch step per collection.
        particleAudioPitchModifier = (particleAudioPitchModifier - 1) * 0.985f + 1;
    }

    public void DecreaseParticleCount(int color) {
        particleCount--;
        particleCountByColor[color]--;
        // Each collection multiplies the pitch, so 0.4 × 1.05 gives 0.42.
        particleAudioPitch *= particleAudioPitchModifier;
        // Collecting the last particle of a color fires the switch event for all subscribed
        // particles.
        if (particleCountByColor[color] == 0) {
            SwitchColors();
            if (gameMaster.playSounds) {
                soundSwitch.Play();
            }
        }
        // The levelEnding check stops a second CompleteLevel from starting.
        if (particleCount == 0 && !levelEnding) {
            StartCoroutine(CompleteLevel());
        }
    }

    private void Update() {
        if (!levelEnding && !playerDied && !gamePaused) {
            if (!gameMaster.tutorialMode) {
                // These checks fire only on the frame when currentTime crosses a threshold, so
                // they must run before the increment below. The flash starts at lowTime (yellow)
                // or highTime (red) and stops 1.5 s later.
                if (currentTime <= gameMaster.lowTime && currentTime + Time.deltaTime > gameMaster.lowTime) {
                    gameMaster.FlashTimeText(gameMaster.gameColor_Yellow);
                    // The five-minute hint appears once, only in gameMode 1 and before level 31.
                    if (!gameMaster.instructionDisplayed[GameMaster.INSTRUCTION_INGAME_FINISH_UNDER_FIVE] && gameMaster.currentLevel < 31 && gameMaster.gameMode == 1) {
                        gameMaster.DisplayMessage("YOU CAN STILL OPEN\nA NEW PATH - FINISH\nIN 5:00 OR LESS", 8f, 0);
                        gameMaster.instructionDisplayed[GameMaster.INSTRUCTION_INGAME_FINISH_UNDER_FIVE] = true;
                    }
                }
                if (currentTime <= gameMaster.lowTime + 1.5f && currentTime + Time.deltaTime > gameMaster.lowTime + 1.5f) {
                    gameMaster.StopFlashTimeText();
                }
                if (currentTime <= gameMaster.highTime && currentTime + Time.deltaTime > gameMaster.highTime) {
                    gameMaster.FlashTimeText(gameMaster.gameColor_Red);
                }
                if (currentTime <= gameMaster.highTime + 1.5f && currentTime + Time.deltaTime > gameMaster.highTime + 1.5f) {
                    gameMaster.StopFlashTimeText();
                }
            }

            currentTime += Time.deltaTime;
            gameMaster.analyticsAbsoluteTime += Time.deltaTime;

            if (gameMaster.debugMode) {
                // CompleteLevel sets levelEnding before its first yield, so holding A starts it
                // only once.
                if (Input.GetKey(KeyCode.A)) {
                    StartCoroutine(CompleteLevel());
                }
                if (Input.GetKey(KeyCode.P)) {
                    Application.CaptureScreenshot("Screenshot.png", 8);
                }
            }
        }
        // Tutorials that complete on movement finish once the player travels more than 5 units.
        // This check sits outside the pause and death guard.
        if (!levelEnding && tutorialMoveToWin && player.distanceTraveled > 5) {
            StartCoroutine(CompleteLevel());
        }
    }
}
