/*
 * Plays levels of the example game frame by frame through the shared GameTest setup and checks
 * what the player would see and what the game stores. Each test launches the game, reaches a suite
 * or level through the map or GameMaster, and then drives input by pressing, moving and releasing
 * the pointer, adding touches or holding keys in Host. Between inputs it runs frames with Play and
 * inspects the level, the player piece, GUI texts, records and music. The helpers at the top wrap
 * these steps, so the tests share one order: launch, start, wait a step, act, assert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class LevelTests : GameTest {
	static LevelMaster Level { get { return Find<LevelMaster>("LevelMaster"); } }
	static Player Piece { get { return Find<Player>("Player"); } }
	static Vector3 At { get { return Piece.transform.position; } }
	static GUIText TimeText { get { return Game.timeText.guiText; } }

	/// <summary>Presses the pointer at one world point, moves it to another in the next frame, and lifts it.</summary>
	static void Drag(Vector3 from, Vector3 to) {
		Play.PointAt(from);
		Host.mouseButton = true;
		Play.Step();
		Play.PointAt(to);
		Play.Step();
		Host.mouseButton = false;
		Play.Step();
	}

	/// <summary>
	/// Touches are given in screen coordinates, so the world point is converted through the main
	/// camera. The fingerId is left at 0, the first finger.
	/// </summary>
	static Touch TouchAt(Vector3 world) { return new Touch { position = Camera.main.WorldToScreenPoint(world) }; }

	static void StartLevel(int level) {
		// The test then waits up to 2 for the wanted level to load and runs one more frame before
		// the caller inspects it.
		Game.StartGameAfterMapScroll(1, level, 0f);
		Assert.True(Play.RunUntil(() => Application.loadedLevel == level, 2));
		Play.Step();
	}

	static bool SteerUntil(Func<bool> done) {
		// The goal is checked after each steering frame, with 30 as the limit. The button is
		// released afterwards even if the goal was not reached, so the next input starts from a
		// released pointer.
		bool reached = Play.RunUntil(() => { Play.Steer(0.5f); return done(); }, 30);
		Host.mouseButton = false;
		return reached;
	}

	/// <summary>
	/// Counts only names that carry a dash after the prefix. For example "Ring-000" counts for
	/// "Ring", and "Grid-2-2" counts for "Grid".
	/// </summary>
	static int Count(string name) { return Host.Objects().Count(g => g.name.StartsWith(name + "-")); }

	static GUIText Shown(string start) {
		// Returns the first enabled text that starts with the prefix, or null when none is on
		// screen. A disabled or empty text never matches.
		return Host.Objects().Select(g => g.guiText).FirstOrDefault(t => t != null && t.enabled && t.text != null && t.text.StartsWith(start));
	}

	/// <summary>A spawned unit starts at its place's bearing from the spawner, which stands at the origin.</summary>
	static void KeepsBearing(string unit, float x, float y) {
		Vector3 at = GameObject.Find(unit).transform.position;
		// Only the direction is compared, within 0.05 radians, and not the distance. For example
		// Grid-0-0 with (2.5, 2.5) expects atan2 of π/4, about 0.785.
		Assert.Equal(Mathf.Atan2(y, x), Mathf.Atan2(at.y, at.x), 0.05);
	}

	static void Shows(string start, Color color) {
		GUIText text = Shown(start);
		Assert.NotNull(text);
		Assert.Equal(color, text.color);
	}

	[Fact]
	public void PlayingALevelDragsCollectsSwitchesColoursAndEnds() {
		LaunchToMap();
		StartSuite("SUITE A");
		Play.Run(0.5f);
		Piece.dragAnywhereEnabled = false;
		// With drag-anywhere off, a drag that starts away from the piece leaves it at the origin,
		// while a drag that starts on the piece takes it to (-2, 0).
		Drag(new Vector3(0, -16, 0), new Vector3(2, -16, 0));
		Assert.Equal(Vector3.zero, At);
		Drag(Vector3.zero, new Vector3(-2, 0, 0));
		Assert.Equal(new Vector3(-2, 0, 0), At);
		Piece.dragAnywhereEnabled = true;
		// With drag-anywhere on, the same far drag moves the piece by its offset of +2, so it goes
		// from (-2, 0) back to the origin.
		Drag(new Vector3(0, -16, 0), new Vector3(2, -16, 0));
		Assert.Equal(Vector3.zero, At);

		LevelMaster level = Level;
		// Steers until no particle of colour 2 is left. At that point 14 particles remain, the
		// ring has colour 2 and the orb colour 1.
		Assert.True(SteerUntil(() => level.particleCountByColor[2] == 0));
		Assert.Equal(14, level.particleCount);
		Assert.Equal(2, Find<Circler>("Ring-000").currentColor);
		Assert.Equal(1, Find<BaseEnemy>("Orb").currentColor);
		Assert.True(SteerUntil(() => level.levelEnding));
		Play.Step();
		Assert.Equal(Play.Clock(level.currentTime), TimeText.text);
		// The finish time is shown on the clock and stored as the record for suite 1, level 0.
		// Neither split sign appears on this finish.
		Assert.Equal(level.currentTime, Game.records[1, 0]);
		Assert.Null(Shown("+"));
		Assert.Null(Shown("-"));

		// Marking the device as handheld makes the test drive the piece by touches instead of the
		// mouse.
		SystemInfo.deviceType = DeviceType.Handheld;
		Host.touches.Add(TouchAt(new Vector3(-12, -22, 0)));
		Play.Step();
		Host.touches[0] = TouchAt(new Vector3(12, 22, 0));
		Play.Step();
		// A drag of (24, 44) would carry the piece past the screen, so its end at (screenHalfX,
		// screenHalfY) shows that the position is held at the screen's half extents.
		Assert.Equal(new Vector3(level.screenHalfX, level.screenHalfY, 0), At);
		// A second finger goes down and the first is lifted: the drag goes on with the second
		Host.touches.Add(new Touch { fingerId = 1, position = TouchAt(Vector3.zero).position });
		Play.Step();
		Host.touches.RemoveAt(0);
		Play.Step();
		Host.touches[0] = new Touch { fingerId = 1, position = TouchAt(new Vector3(-2, -2, 0)).position };
		Play.Step();
		// The second finger moves from the origin to (-2, -2), so the piece moves by the same
		// offset from the corner.
		Assert.Equal(level.screenHalfX - 2, At.x, 0.01);
		Assert.Equal(level.screenHalfY - 2, At.y, 0.01);
		Host.touches.Clear();
		// With all fingers lifted, the finished level gives way to level 2 within 3.
		Assert.True(Play.RunUntil(() => Application.loadedLevel == 2, 3));
		Play.Step();
		Assert.Equal("A-2", Game.levelNameText.guiText.text);
	}

	[Fact]
	public void TouchingAnOrbOrJumpingAcrossOneKillsAndRestartsTheLevel() {
		LaunchToMap();
		StartSuite("SUITE A");
		Play.Run(0.5f);
		LevelMaster level = Level;
		Host.mouseButton = true;
		// Each frame the pointer is placed one unit from the piece toward Ring-000, so the piece
		// walks into it until it dies.
		Assert.True(Play.RunUntil(() => {
			Vector3 move = GameObject.Find("Ring-000").transform.position - At;
			move.z = 0;
			Play.PointAt(At + move.normalized);
			return Piece.dead;
		}, 5));
		Host.mouseButton = false;
		float died = level.currentTime;
		Assert.True(Play.RunUntil(() => Level != level, 5));
		Play.Step();
		// A restart after a death keeps the clock within 0.05 of the time of death, and it counts
		// one death in both counters.
		Assert.InRange(Level.currentTime, died, died + 0.05f);
		Assert.Equal(1, Game.analyticsDeathCount);
		Assert.Equal(1, Game.analyticsTotalDeathCount);

		Play.Run(0.5f);
		Play.PointAt(Vector3.zero);
		Host.mouseButton = true;
		Play.Step();
		// A single frame's jump from the origin to (12, 20.8) crosses an enemy. The piece dies and
		// ends exactly on an enemy whose colour is not 2.
		Play.PointAt(new Vector3(12, 20.8f, 0));
		Play.Step();
		Assert.True(Piece.dead);
		Assert.Contains(Host.Objects(), g => g.GetComponent<BaseEnemy>() != null && g.GetComponent<BaseEnemy>().currentColor != 2 && g.transform.position == At);
	}

	[Fact]
	public void SpawnersLayOutTheirUnitsAndCirclersOrbitPulseAndFollow() {
		// Each check confirms that no Spawn behaviour is left once a level has loaded.
		Action noSpawners = () => Assert.DoesNotContain(Host.Objects(), g => g.GetComponents<MonoBehaviour>().Any(b => b.GetType().Name.StartsWith("Spawn")));
		LaunchToMap();
		StartLevel(1);
		noSpawners();
		Assert.Equal(9, Count("Grid"));
		Assert.NotNull(GameObject.Find("Grid-2-2"));
		KeepsBearing("Grid-0-0", 2.5f, 2.5f);
		Assert.Equal(8, Count("Ring"));
		Circler ring = Find<Circler>("Ring-000");
		// Eight rings spaced evenly give a gap of 2π/8 between neighbours.
		Assert.Equal(2 * Mathf.PI / 8, Find<Circler>("Ring-001").currentAngle - ring.currentAngle, 3);
		float angle = ring.currentAngle;
		Play.Run(0.5f);
		// A gain of 0.15 in 0.5 s means the ring turns at 0.3 radians per second on a radius of
		// 7.5.
		Assert.Equal(angle + 0.15f, ring.currentAngle, 3);
		Assert.Equal(7.5f, ring.transform.position.magnitude, 3);

		StartLevel(2);
		noSpawners();
		Assert.Equal(7, Count("Spiral"));
		Assert.NotNull(GameObject.Find("Spiral-001"));
		Assert.Equal(6, Count("Blade"));
		Assert.Equal(6, Count("Swing"));
		Circler swing = Find<Circler>("Swing-000");
		GameObject target = GameObject.Find("Ring-000");
		Assert.Same(target, swing.target);
		Assert.Equal(0, swing.ellipseRatio);
		Assert.Contains(swing, target.GetComponent<BaseEnemy>().followers);
		Vector3 start = target.transform.position;
		// For a whole second the follower never gets more than 1.001 from its target, even though
		// the target moves more than 2.
		Assert.False(Play.RunUntil(() => Vector3.Distance(swing.transform.position, target.transform.position) > 1.001f, 1));
		Assert.True(Vector3.Distance(start, target.transform.position) > 2);

		StartLevel(3);
		noSpawners();
		Assert.Equal(6, Count("Triangle"));
		Assert.NotNull(GameObject.Find("Triangle-2-1"));
		KeepsBearing("Triangle-0-1", 1.05f, 1.82f);
		Assert.Equal(5, Count("Blade"));
		Circler pulse = Find<Circler>("Pulse-000");
		Play.Run(1);
		// After 1 s the pulse is shrinking and after 2.5 s more it is growing, with the radius
		// kept between its small and large bounds each time.
		Assert.True(pulse.pulseRate < 0);
		Assert.InRange(pulse.radius, pulse.radiusSmall, pulse.radiusLarge);
		Play.Run(2.5f);
		Assert.True(pulse.pulseRate > 0);
		Assert.InRange(pulse.radius, pulse.radiusSmall, pulse.radiusLarge);

		StartLevel(4);
		noSpawners();
		Assert.Equal(6, Count("Columns"));
		Assert.NotNull(GameObject.Find("Columns-1-2"));
		KeepsBearing("Columns-1-2", -1.1f, -2.2f);
		BaseEnemy centre = Find<BaseEnemy>("Centre");
		Assert.Equal(8, centre.followers.Length);
		Assert.All(centre.followers, f => Assert.Same(centre.gameObject, f.target));
		Assert.Equal(22, Level.particleCount);
		// A circler that keeps its place about its target, on the default 3:1 ellipse
		Circler placed = ((GameObject)UnityEngine.Object.Instantiate(Resources.Load("Circler"), new Vector3(4, 1, 0), Quaternion.identity)).GetComponent<Circler>();
		placed.target = centre.gameObject;
		placed.preserveLocation = true;
		Play.Step();
		Assert.Equal(4, placed.transform.position.x, 0.001);
		Assert.Equal(1, placed.transform.position.y, 0.001);
	}

	static void AssertPaused(LevelMaster level) {
		// Over 0.5 s of frames the level time must not move. The pause menu sits at z -11 with the
		// background shown.
		float time = level.currentTime;
		Play.Run(0.5f);
		Assert.True(level.gamePaused);
		Assert.Equal(time, level.currentTime);
		Assert.Equal("GAME PAUSED", TimeText.text);
		Assert.Equal(-11, GameObject.Find("PauseMenuButtons").transform.position.z);
		Assert.True(GameObject.Find("Background").renderer.enabled);
	}

	[Fact]
	public void PauseByButtonKeyOrAppPauseThenResumeRetryOrQuit() {
		LaunchToMap();
		StartSuite("SUITE A");
		Play.Run(1);
		LevelMaster level = Level;
		Play.Click("PauseButton");
		AssertPaused(level);
		Play.Click("PauseButtonResume");
		Assert.False(level.gamePaused);
		// Resuming moves the pause menu away to y 100, and the level clock runs again.
		Assert.Equal(100, GameObject.Find("PauseMenuButtons").transform.position.y);
		float time = level.currentTime;
		Play.Run(0.5f);
		Assert.True(level.currentTime > time);

		// "space" is the lower-case name that Input.GetKey(KeyCode.Space) looks up. It is held for
		// one frame only.
		Host.keys.Add("space");
		Play.Step();
		Host.keys.Clear();
		AssertPaused(level);
		Play.Click("PauseButtonRetry");
		Assert.True(Play.RunUntil(() => Level != level, 2));
		Play.Step();
		Assert.Equal(1, Application.loadedLevel);
		// Unlike a restart after a death, Retry starts the clock again from about 0.
		Assert.InRange(Level.currentTime, 0, 0.05f);

		Play.Run(0.5f);
		// Pausing the application pauses the game just as the button did. Quit then returns to
		// title screen 2 with the title loop playing.
		Host.ApplicationPause(true);
		AssertPaused(Level);
		Play.Click("PauseButtonQuit");
		Assert.Equal(Scenes.TITLE, Application.loadedLevel);
		Assert.Equal(2, Title.currentScreen);
		Assert.Equal("theme2 - loop", Game.musicLoop.clip.name);
		Assert.True(Game.musicLoop.isPlaying);
	}

	[Fact]
	public void RestartWhilePausedWaitsForTheUnpause() {
		LaunchToMap();
		StartSuite("SUITE A");
		LevelMaster level = Level;
		Game.PauseGame();
		level.RestartLevel();
		Play.Run(0.5f);
		// A restart asked for while paused is only flagged. The level stays the same and no death
		// is counted until Resume.
		Assert.True(level.restartLevelOnUnpause);
		Assert.Same(level, Level);
		Assert.Equal(0, Game.analyticsDeathCount);
		Play.Click("PauseButtonResume");
		Assert.NotSame(level, Level);
		Assert.Equal(1, Game.analyticsDeathCount);
	}

	[Fact]
	public void TutorialTeachesInFiveScenesAndStoresNoRecords() {
		Launch();
		Play.Click("TutorialButton");
		Assert.True(Play.RunUntil(() => Application.loadedLevelName == "074-tutorial-1", 5));
		Play.Step();
		Assert.Equal("THIS ~ IS YOU. TOUCH\nAND DRAG ANYWHERE TO MOVE.", Message);
		Assert.Equal("1/5", Game.levelNameText.guiText.text);
		Drag(new Vector3(0, -10, 0), new Vector3(6, -10, 0));
		Assert.Equal("OK!", Game.levelNameText.guiText.text);
		Assert.True(Play.RunUntil(() => Application.loadedLevelName == "075-tutorial-2", 3));
		Play.Step();
		Assert.StartsWith("YOU DON’T NEED TO TOUCH ~", Message);
		Drag(Vector3.zero, new Vector3(0, 10, 0));
		Assert.Equal(new Vector3(0, 10, 0), At);
		// A drag that starts on the piece moves it to (0, 10), but in this tutorial scene the
		// distance travelled stays 0.
		Assert.Equal(0f, Piece.distanceTraveled);
		Drag(new Vector3(0, -10, 0), new Vector3(6, -10, 0));
		Assert.True(Play.RunUntil(() => Application.loadedLevelName == "076-tutorial-3", 3));

		HashSet<string> seen = new HashSet<string>();
		// The message is recorded after each frame so that a message shown only briefly during the
		// auto-played run can still be found.
		Play.AfterFrame = () => seen.Add(Message);
		Assert.True(Play.PlayRun(60));
		Play.Step();
		Assert.Contains("THE CLOCK IS TICKING!\nFINISH FAST TO UNLOCK NEW\n\"SUITES\" OF LEVELS.", seen);
		Assert.Equal(2, Title.currentScreen);
		Assert.Equal(-1, Game.whichSuite);
		// At the end of the tutorial the game returns to the title with no suite chosen and no
		// button state saved.
		Assert.False(PlayerPrefs.HasKey("Button State 0"));
	}

	[Fact]
	public void MessagesWaitShowFadeAndHide() {
		Launch();
		GUIText text = Game.messageText.guiText;
		// With these arguments the text is hidden for the first 0.5 s and shown from about 0.55 s.
		// It is white at first, green at 0.75 s, white again at 1.45 s and gone by 1.55 s.
		Game.DisplayMessage("LT HELLO", 1f, 0.5f);
		Play.Run(0.4f);
		Assert.Null(Message);
		Play.Run(0.15f);
		Assert.Equal("LT HELLO", Message);
		Assert.Equal(Color.white, text.color);
		Play.Run(0.2f);
		Assert.Equal(Game.gameColor_Green, text.color);
		Play.Run(0.7f);
		Assert.Equal(Color.white, text.color);
		Play.Run(0.1f);
		Assert.Null(Message);

		// A duration of 0 keeps the message up after 3 s, and DestroyMessage hides a 5 s message
		// within 0.15 s.
		Game.DisplayMessage("LT STAY", 0, 0);
		Play.Run(3);
		Assert.Equal("LT STAY", Message);
		Game.DisplayMessage("LT GONE", 5, 0);
		Play.Run(1);
		Game.DestroyMessage();
		Play.Run(0.15f);
		Assert.Null(Message);
	}

	[Fact]
	public void TimeTextFlashesAtTheLowAndHighTimes() {
		LaunchToMap();
		StartSuite("SUITE A");
		// Setting the clock 0.05 before a limit makes the time text flash in that limit's colour
		// within 0.5 s. After 1.45 s more it stays white.
		Level.currentTime = Game.lowTime - 0.05f;
		Assert.True(Play.RunUntil(() => TimeText.color == Game.gameColor_Yellow, 0.5f));
		Assert.Equal("YOU CAN STILL OPEN\nA NEW PATH - FINISH\nIN 5:00 OR LESS", Message);
		Play.Run(1.45f);
		Assert.False(Play.RunUntil(() => TimeText.color != Color.white, 0.5f));
		Level.currentTime = Game.highTime - 0.05f;
		Assert.True(Play.RunUntil(() => TimeText.color == Game.gameColor_Red, 0.5f));
		Play.Run(1.45f);
		Assert.False(Play.RunUntil(() => TimeText.color != Color.white, 0.5f));
	}

	[Fact]
	public void DebugModeShowsTheFpsAndTakesKeys() {
		LaunchToMap();
		Game.debugMode = true;
		StartSuite("SUITE A");
		Play.Run(1);
		// Debug mode shows the FPS counter. In this test key c adds more than 1 s to the clock, b
		// marks every map button unlocked yellow, and a ends the level with a record.
		Assert.Equal("60.00", Find<GUIText>("FPScounter").text);
		float time = Level.currentTime;
		Host.keys.Add("c");
		Play.Step();
		Host.keys.Clear();
		Assert.True(Level.currentTime > time + 1);
		Host.keys.Add("b");
		Play.Step();
		Host.keys.Clear();
		Assert.All(Game.mapButtonNewState, s => Assert.Equal(GameMaster.MAP_BUTTON_STATE_UNLOCKED_YELLOW, s));
		Host.keys.Add("a");
		Assert.True(Play.RunUntil(() => Application.loadedLevel == 2, 0.2f));
		Host.keys.Clear();
		Assert.True(Game.records[1, 0] > 0);
	}

	[Fact]
	public void MusicFadesIntoTheSuiteCueAndBackToTheTitle() {
		LaunchToMap();
		Assert.Equal("theme2 - start", Game.musicStart.clip.name);
		Assert.Equal(0.7f, Game.musicLoop.volume);
		Play.Click("SUITE A");
		Play.Run(0.2f);
		// Within 0.2 s of choosing the suite, the title loop is fading. Once level 1 loads, both
		// sources carry the suite cue at 0.7, and after the suite is played through they carry the
		// title theme again.
		Assert.InRange(Game.musicLoop.volume, 0.01f, 0.6f);
		Assert.True(Play.RunUntil(() => Application.loadedLevel == 1, 2));
		Assert.Equal("pop2 - loop", Game.musicStart.clip.name);
		Assert.Equal("pop2 - loop", Game.musicLoop.clip.name);
		Assert.True(Game.musicLoop.isPlaying);
		Assert.Equal(0.7f, Game.musicLoop.volume);
		Assert.True(Play.PlayRun(120));
		Assert.Equal("theme2 - start", Game.musicStart.clip.name);
		Assert.Equal("theme2 - loop", Game.musicLoop.clip.name);
		Assert.True(Game.musicLoop.isPlaying);
		Assert.Equal(0.7f, Game.musicLoop.volume);
	}

	[Fact]
	public void SplitsAndDeltasShowTheirSignAgainstTheRecords() {
		// Records are seeded before launch: 1 s for levels 1 and 3 gives a slower red "+" split,
		// and 1000 s for level 2 gives a faster green "-" split.
		PlayerPrefs.SetFloat("Mode 1 Level 1", 1f);
		PlayerPrefs.SetFloat("Mode 1 Level 2", 1000f);
		PlayerPrefs.SetFloat("Mode 1 Level 3", 1f);
		LaunchToMap();
		StartSuite("SUITE A");
		for (int n = 1; n <= 3; n++) {
			Assert.True(SteerUntil(() => Level.levelEnding));
			Play.Step();
			if (n == 1) {
				Assert.Equal("+" + Play.Clock(Level.currentTime - 1), Shown("+").text);
				// The first level shows its split as its time minus the 1 s record and no Δ text.
				// Levels 2 and 3 show a Δ text in the same sign and colour as their split.
				Assert.Null(Shown("Δ"));
			}
			Shows(n == 2 ? "-" : "+", n == 2 ? Game.gameColor_Green : Game.gameColor_Red);
			if (n > 1) Shows(n == 2 ? "Δ-" : "Δ+", n == 2 ? Game.gameColor_Green : Game.gameColor_Red);
			Assert.True(Play.RunUntil(() => Application.loadedLevel == n + 1, 3));
			Play.Step();
		}
	}
}
