/*
 * Runs the title scene on top of the shared GameMaster. Start restores the saved screen and posts
 * the finished run's time. SetCurrentScreen picks a target that Update glides the camera toward,
 * and OnButtonClicked turns a button name into a map choice, a screen change or an option. Map
 * names go through SuiteIndex and leaderboard names through SuiteKey, and the suite last opened on
 * the records screen is kept for paging. Option cases break out of the switch to be saved, while
 * every other case returns first.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Controller of the title scene: which screen is shown (0 title, 1 instructions, 2 stage select,
/// 3 options, 6 can't reach the server, 8 name entry, 10 review prompt), the camera moves between
/// them, the star field, and what the title buttons do.
/// </summary>
public class TitleMaster : MonoBehaviour {

	public AudioSource soundSwitch;
	public AudioSource soundChime;

	public int currentScreen;
	public int nextScreen;
	/// <summary>
	/// Set by SetCurrentScreen and cleared by Update once the camera reaches its target.
	/// </summary>
	public bool currentlyMoving;

	public bool queryingNameDatabase;
	public string nameEntryString;
	public TextDisplay nameDisplay;

	// Camera position of each screen, indexed by screen number
	public Vector3[] screenPositions;
	public float cameraSpeed = 60f;

	public HSController hsController;
	public InstructionPanel instructionPanel;

	// Delay handed to StartGameAfterMapScroll, while the camera drops off the map
	const float START_DELAY = 0.5f;

	private GameMaster gameMaster;
	private GameObject stars;
	private string openSuite;

	void Start () {
		gameMaster = GameObject.Find("GameMaster").GetComponent<GameMaster>();
		gameMaster.SetCameraSize();

		currentScreen = gameMaster.titleScreenCurrentScreen;
		// The camera is placed at once, not glided, so the scene opens on the screen last left;
		// currentScreen must be a valid index into screenPositions.
		Camera.main.transform.position = screenPositions[currentScreen];

		// Post the time of the run just finished
		if (gameMaster.whichSuite >= 0 && gameMaster.playerName != null) {
			hsController.AddUserScore(gameMaster.playerName, gameMaster.currentTime, SuiteKey(gameMaster.whichSuite));
		}
	}

	void Update () {
		if (currentlyMoving) {
			Transform cameraTransform = Camera.main.transform;
			Vector3 target = screenPositions[currentScreen];
			float step = cameraSpeed * Time.deltaTime;
			// Snapping once the remaining distance fits in one frame's step keeps the camera from
			// overshooting. For example, at 60 units a second and 1/60 s a frame the step is 1, so
			// a camera 0.8 away lands exactly on the target.
			if (Vector3.Distance(cameraTransform.position, target) <= step) {
				cameraTransform.position = target;
				currentlyMoving = false;
			}
			else {
				cameraTransform.position = cameraTransform.position + (target - cameraTransform.position).normalized * step;
			}
		}
	}

	public void SetCurrentScreen(int whichScreen) {
		// Any records view or open score window is closed before the screen changes.
		if (gameMaster.onRecordsScreen) {
			gameMaster.SwitchStageSelectAndRecords();
		}
		if (hsController.windowOpen) {
			hsController.CloseRecords();
		}
		currentScreen = whichScreen;
		gameMaster.titleScreenCurrentScreen = whichScreen;
		currentlyMoving = true;
	}

	public void ShowStars() {
		SetStarsActive(true);
	}

	public void HideStars() {
		SetStarsActive(false);
	}

	// The star field is found while still active, then kept, since Find skips inactive objects
	void SetStarsActive(bool active) {
		if (stars == null) {
			stars = GameObject.Find("Stars");
		}
		if (stars) {
			stars.SetActive(active);
		}
	}

	// Map buttons are named by their suite: 0-9 are suites A-J, 10 Les Batards, 11 Gran Turismo
	int SuiteIndex(string buttonName) {
		if (buttonName == "LES BATARDS") {
			return 10;
		}
		if (buttonName == "GRAND TOUR") {
			return 11;
		}
		// Only the seven-character form "SUITE X" with X from A to J matches. "SUITE C" gives 2,
		// while "SUITE K" or "SUITE CC" gives -1, which OnButtonClicked treats as not a map
		// button.
		if (buttonName.Length == 7 && buttonName.StartsWith("SUITE ") && buttonName[6] >= 'A' && buttonName[6] <= 'J') {
			return buttonName[6] - 'A';
		}
		return -1;
	}

	// The leaderboard key that HSController.OpenHighScoreWindow asks for
	string SuiteKey(int suite) {
		if (suite == 10) {
			return "suite_lb";
		}
		if (suite == 11) {
			return "grandtour";
		}
		// Suites 0 to 9 map to a letter, so suite 3 gives "suite_d".
		return "suite_" + (char)('a' + suite);
	}

	public void OnButtonClicked(string buttonName) {
		int suite = SuiteIndex(buttonName);
		if (suite >= 0) {
			if (gameMaster.onRecordsScreen) {
				// Kept so the page buttons can reload the same leaderboard; it stays null until a
				// map button is clicked on the records screen.
				openSuite = buttonName;
				hsController.OpenHighScoreWindow(gameMaster.playerName, buttonName);
			}
			else if (suite == 11) {
				gameMaster.StartGameAfterMapScroll(0, 1, START_DELAY);
			}
			else {
				// A lettered suite starts at the first level of its block, e.g. suite 2 starts at
				// 2 * LEVELS_PER_SUITE + 1.
				gameMaster.StartGameAfterMapScroll(1, suite * GameMaster.LEVELS_PER_SUITE + 1, START_DELAY);
			}
			return;
		}

		switch (buttonName) {
			case "RecordsButton":
				gameMaster.SwitchStageSelectAndRecords();
				if (!gameMaster.onRecordsScreen && hsController.windowOpen) {
					hsController.CloseRecords();
				}
				return;
			case "ScoresUpButton":
				if (openSuite != null) {
					// The offset moves by one page of SCORE_LINECOUNT lines and is not bounded
					// here.
					hsController.offset -= HSController.SCORE_LINECOUNT;
					hsController.ReloadScores(gameMaster.playerName, openSuite);
				}
				return;
			case "ScoresDownButton":
				if (openSuite != null) {
					hsController.offset += HSController.SCORE_LINECOUNT;
					hsController.ReloadScores(gameMaster.playerName, openSuite);
				}
				return;
			case "PlayButton":
			case "BackButton":
				SetCurrentScreen(2);
				return;
			case "TutorialButton":
				gameMaster.StartGameAfterMapScroll(2, 74, START_DELAY);
				return;
			case "OptionsButton":
				SetCurrentScreen(3);
				return;
			case "InstructionsButton":
				SetCurrentScreen(1);
				return;
			case "InstructionLeftButton":
				instructionPanel.changePanel(-1);
				return;
			case "InstructionRightButton":
				instructionPanel.changePanel(1);
				return;
			case "TouchSettings1xButton":
				gameMaster.touchSensitivity = 1.0f;
				break;
			case "TouchSettings2xButton":
				gameMaster.touchSensitivity = 1.5f;
				break;
			case "TouchSettings3xButton":
				gameMaster.touchSensitivity = 2.0f;
				break;
			case "PlayMusicButton":
				gameMaster.playMusic = !gameMaster.playMusic;
				if (gameMaster.playMusic) {
					gameMaster.musicStart.volume = 0.7f;
					gameMaster.musicLoop.volume = 0.7f;
				}
				else {
					gameMaster.musicStart.volume = 0.0f;
					gameMaster.musicLoop.volume = 0.0f;
				}
				break;
			case "PlaySoundsButton":
				gameMaster.playSounds = !gameMaster.playSounds;
				break;
			case "ShowSplitsButton":
				gameMaster.showSplitTimes = !gameMaster.showSplitTimes;
				break;
			case "ShowDeltasButton":
				gameMaster.showSplitDeltas = !gameMaster.showSplitDeltas;
				break;
			case "PaletteButton":
				// Next unlocked palette
				int palette = gameMaster.currentPalette;
				// Walks round the array from the current palette and stops at the next unlocked
				// one. With four palettes, current 3 and only 0 and 3 unlocked, it wraps to 0; if
				// the current one is the only one unlocked, it comes back to itself.
				do {
					palette = (palette + 1) % gameMaster.paletteUnlocked.Length;
				} while (!gameMaster.paletteUnlocked[palette]);
				gameMaster.currentPalette = palette;
				gameMaster.UpdateColors();
				break;
			case "ClearDataButton":
				gameMaster.ClearUserData();
				// The game is reset and the current scene reloaded, and the case returns so the
				// cleared options are not saved again.
				gameMaster.InitGame();
				Application.LoadLevel(Application.loadedLevel);
				return;
			default:
				return;
		}
		// Every option change is saved
		gameMaster.SaveOptions();
	}
}
