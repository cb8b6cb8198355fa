/*
 * Exercises the map screen end to end: each test seeds saved state such as button states, record
 * times or the player name through PlayerPrefs, launches, then clicks suites and plays runs
 * through the `Play` driver and checks the map, the records and the leaderboard rows. `States` and
 * `Map` write and read the button states, `Line` renders one leaderboard row as text, and
 * `RunSuite` presets the run clock so that a finish lands above or below a time limit.
 * `WatchMessages` keeps every message shown after each frame, so messages that flash by between
 * assertions can still be checked. Prefs are written before launching because the game loads them
 * at start.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ScoreServer;
using UnityEngine;
using Xunit;

public class MapTests : GameTest {
	const string Offline = "http://127.0.0.1:9";

	/// <summary>
	/// Writes consecutive keys from index 0, so States(4, 0, 1) sets "Button State 0" to 4, "Button
	/// State 1" to 0 and "Button State 2" to 1, and leaves higher indexes untouched.
	/// </summary>
	static void States(params int[] states) {
		for (int i = 0; i < states.Length; i++) PlayerPrefs.SetInt("Button State " + i, states[i]);
	}

	static int[] Map(int count) { return Game.mapButtonState.Take(count).ToArray(); }

	static GUIText G(string name) { return Find<GUIText>(name); }

	/// <summary>
	/// Joins the rank, name and score texts of row i, writing "-" for a disabled text, so an empty
	/// row reads "- - -".
	/// </summary>
	static string Line(int i) {
		return string.Join(" ", new[] { "RankText-", "NameText-", "ScoreText-" }.Select(n => G(n + i)).Select(t => t.enabled ? t.text : "-"));
	}

	/// <summary>
	/// The label under the records button, which reads "RECORDS" normally and "STAGE\nSELECT" while
	/// the records view is open.
	/// </summary>
	static string RecordsText { get { return GameObject.Find("RecordsButton").transform.Find("MapScreenTimeDisplay(Clone)").GetComponent<TextMesh>().text; } }

	/// <summary>Starts a suite from the map with the clock already at `time`, plays it and waits out the map's animations.</summary>
	static void RunSuite(string button, float time) {
		Play.Click(button);
		// Setting the clock right after the click means the finish time is `time` plus the time
		// taken to play, so 300 always ends over the 5:00 limit and 0 ends well under it.
		Game.currentTime = time;
		Assert.True(Play.RunUntil(() => Application.loadedLevel != Scenes.TITLE, 5));
		Assert.True(Play.PlayRun(900));
		// After the run, the map plays its unlock animations with buttons locked, and the next
		// click is ignored until `lockButtons` clears.
		Play.Run(0.2f);
		Assert.True(Play.RunUntil(() => !Game.lockButtons, 10));
	}

	static HashSet<string> WatchMessages() {
		HashSet<string> seen = new HashSet<string>();
		// The returned set is filled on every later frame, so callers check it after the run
		// rather than at the moment a message appears.
		Play.AfterFrame = () => seen.Add(Message);
		return seen;
	}

	[Fact]
	public void MapButtonsShowTheirStateAndAnimateUnlocks() {
		// Buttons 5 to 8 hold states 1 to 4, and button 4 holds 0, so the loop below covers every
		// state once.
		States(4, 0, 0, 0, 0, 1, 2, 3, 4);
		PlayerPrefs.SetInt("Inline Instruction 7", 1);
		PlayerPrefs.SetString("Player Name", "MTSTATE");
		LaunchToMap();
		// Ring colour per state, indexed by state - 1: states 1 and 2 are red, 3 yellow and 4
		// green.
		Color[] colors = { Color.red, Color.red, Color.yellow, Color.green };
		for (int state = 0; state <= 4; state++) {
			string button = Scenes.MapButtonNames[4 + state];
			SpriteRenderer ring = Ring(button);
			Assert.Equal(state > 0, ring.enabled);
			// The button sprite itself only shows from state 2 upward, while the ring already
			// shows at state 1.
			Assert.Equal(state > 1, GameObject.Find(button).renderer.enabled);
			if (state > 0) Assert.Equal(colors[state - 1], ring.color);
		}
		// A locked suite does not start: it shows the unlock condition and the scene stays on the
		// title.
		Play.Click("SUITE F");
		Play.Run(1);
		Assert.Equal("FINISH THE SUITES\nBEFORE IT IN UNDER 5:00", Message);
		Assert.Equal(Scenes.TITLE, Application.loadedLevel);

		StartSuite("SUITE A");
		Assert.True(Play.PlayRun(120));
		HashSet<string> seen = WatchMessages();
		Play.Run(0.2f);
		Assert.True(Game.lockButtons);
		// This click lands while `lockButtons` is set; the scene is still the title five seconds
		// later, so the click was ignored.
		Play.Click("SUITE A");
		Assert.True(Play.RunUntil(() => !Game.lockButtons, 5));
		Play.Run(5);
		Assert.Equal(Scenes.TITLE, Application.loadedLevel);
		Assert.Equal(new[] { 4, 2, 2 }, Map(3));
		Assert.True(Ring("SUITE B").enabled);
		Assert.Equal(Color.red, Ring("SUITE B").color);
		Assert.Contains("NEW RECORD!", seen);
	}

	[Fact]
	public void SuiteGrandTourAndLesBatardsStartAtTheirLevels() {
		States(2, 2, 0, 0, 0, 0, 0, 0, 0, 0, 2, 2);
		LaunchToMap();
		// Each tuple is the button, the scene it loads, the game mode and the expected `highTime`;
		// the Grand Tour runs in mode 0 with a 1200 limit, the others in mode 1 with 300.
		foreach (Tuple<string, int, int, float> start in new[] { Tuple.Create("SUITE B", 6, 1, 300f), Tuple.Create("GRAND TOUR", 1, 0, 1200f), Tuple.Create("LES BATARDS", 51, 1, 300f) }) {
			StartSuite(start.Item1);
			Assert.Equal(start.Item2, Application.loadedLevel);
			Assert.Equal(start.Item3, Game.gameMode);
			Assert.Equal(start.Item4, Game.highTime);
			Play.Click("PauseButton");
			Play.Click("PauseButtonQuit");
			Assert.True(Play.RunUntil(() => Application.loadedLevel == Scenes.TITLE, 5));
			Play.Step();
		}
	}

	[Fact]
	public void SuiteRunEndSavesRecordsUnlocksAndReturnsToTheMap() {
		LaunchToMap();
		StartSuite("SUITE A");
		Assert.Equal("pop2 - loop", Game.musicLoop.clip.name);
		Assert.True(Play.PlayRun(120));
		Play.Step();
		Assert.Equal(2, Title.currentScreen);
		Assert.Equal("theme2 - loop", Game.musicLoop.clip.name);
		Assert.True(Game.musicLoop.isPlaying);
		for (int j = 0; j < 5; j++) {
			// The saved splits must rise strictly, and each one is also stored under "Mode 1 Level
			// n" with n counting from 1.
			Assert.True(Game.recordsSaved[1, j] > (j > 0 ? Game.recordsSaved[1, j - 1] : 0));
			Assert.Equal(Game.recordsSaved[1, j], PlayerPrefs.GetFloat("Mode 1 Level " + (j + 1)));
		}
		Assert.Equal(Game.currentTime, Game.recordsSaved[1, 4]);
		// After the run the title moves on to screen 8, the name entry, because no player name was
		// set.
		Assert.True(Play.RunUntil(() => Title.currentScreen == 8, 10));
		Assert.Equal(new[] { 4, 2, 2, 0 }, Map(4));
		// With SUITE A at state 4 both of its outgoing paths are shown.
		Transform paths = GameObject.Find("SUITE A").transform.Find("Paths");
		Assert.True(paths.Find("MapPathLeft").GetComponent<SpriteRenderer>().enabled && paths.Find("MapPathRight").GetComponent<SpriteRenderer>().enabled);
		Assert.False(Game.paletteUnlocked[GameMaster.PALETTE_HEATMAP]);
	}

	[Fact]
	public void RecordsViewShowsTimesAndTheLeaderboard() {
		PlayerPrefs.SetFloat("Mode 1 Level 5", 95.5f);
		PlayerPrefs.SetString("Player Name", "MTME");
		States(2, 0, 0, 0, 0, 0, 0, 0, 0, 2);
		LaunchToMap();
		Title.hsController.AddUserScore("MTJA", 90, "suite_j");
		Title.hsController.AddUserScore("MTME", 95.5f, "suite_j");
		Play.Click("RecordsButton");
		Assert.True(Game.onRecordsScreen);
		Assert.Equal("STAGE\nSELECT", RecordsText);
		TextMesh time = GameObject.Find("SUITE A").transform.Find("TimeText").GetComponent<TextMesh>();
		Assert.True(time.renderer.enabled);
		// 95.5 seconds shows on the map as whole minutes and seconds, "01:35", while the
		// leaderboard keeps hundredths, "01:35.50".
		Assert.Equal("01:35", time.text);
		Play.Click("SUITE J");
		Assert.Equal("1 MTJA 01:30.00", Line(0));
		Assert.Equal("2 MTME 01:35.50", Line(1));
		// The player's own row, MTME at rank 2, turns white while the other rows stay green.
		Assert.True(Play.RunUntil(() => G("NameText-1").color == Color.white && G("NameText-0").color == Color.green, 0.5f));
		Play.Click("ScoresDownButton");
		Assert.Equal(10, Title.hsController.offset);
		// The next page starts at offset 10, but only two scores exist, so its first row is empty.
		Assert.Equal("- - -", Line(0));
		Play.Click("ScoresUpButton");
		Assert.Equal("1 MTJA 01:30.00", Line(0));
		Play.Click("RecordsButton");
		Assert.False(Game.onRecordsScreen || Title.hsController.windowOpen);
		Assert.Equal("- - -", Line(0));
		Assert.Equal("RECORDS", RecordsText);
	}

	[Fact]
	public void NameEntryChecksAndSavesTheName() {
		Launch();
		Title.SetCurrentScreen(8);
		Play.RunUntil(() => !Title.currentlyMoving, 5);
		Play.Type("MTX");
		Play.Click("NameEraseButton");
		Play.Click("NameEraseButton");
		// Typing "MTX" and erasing twice leaves only "M".
		Assert.Equal("M", Title.nameEntryString);
		Play.Click("NameOKButton");
		Assert.Equal("PICK SOMETHING\nLONGER, PLEASE", Message);
		// The entry still holds "M", so this makes "MASS".
		Play.Type("ASS");
		Play.Click("NameOKButton");
		Assert.Equal("DON'T BE RUDE", Message);
		// Three erasures cut "MASS" back to "M", so typing "TNAMEQ" gives "MTNAMEQ".
		for (int i = 0; i < 3; i++) Play.Click("NameEraseButton");
		Play.Type("TNAMEQ");
		Play.Click("NameOKButton");
		Assert.Equal("MTNAMEQ", PlayerPrefs.GetString("Player Name"));
		Assert.Equal(Title.nextScreen, Title.currentScreen);
		Title.SetCurrentScreen(8);
		Play.RunUntil(() => !Title.currentlyMoving, 5);
		// The saved name is offered again and is now rejected as taken.
		Play.Click("NameOKButton");
		Assert.Equal("THAT NAME\nALREADY EXISTS", Message);
		// With the server unreachable, the same click goes on to screen 6 instead of showing a
		// message.
		Environment.SetEnvironmentVariable("UNITY_WWW_SERVER", Offline);
		Play.Click("NameOKButton");
		Assert.Equal(6, Title.currentScreen);
	}

	[Fact]
	public void FinishedRunTimeShowsOnItsLeaderboard() {
		// On a device whose locale writes decimals with a comma; the server writes them with a dot
		CultureInfo comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
		comma.NumberFormat.NumberDecimalSeparator = ",";
		comma.NumberFormat.NumberGroupSeparator = ".";
		// Parsing of server times must not follow this culture, or the row below would show a
		// wrong time.
		CultureInfo.CurrentCulture = comma;
		PlayerPrefs.SetString("Player Name", "MTPOST");
		LaunchToMap();
		RunSuite("SUITE A", 0);
		Play.Click("RecordsButton");
		Play.Click("SUITE A");
		HSController scores = Title.hsController;
		Assert.True(scores.rank > 0);
		// Converts the rank to a row on the visible page; for example rank 12 at offset 10 is row
		// 1.
		Assert.Equal(scores.rank + " MTPOST " + Play.Clock(Game.currentTime), Line(scores.rank - scores.offset - 1));
	}

	[Fact]
	public void LevelAndSuiteAnalyticsReachTheServer() {
		string previous = Environment.GetEnvironmentVariable("UNITY_WWW_SERVER");
		using (GameServer server = new GameServer()) {
			server.Start();
			Environment.SetEnvironmentVariable("UNITY_WWW_SERVER", server.Url);
			LaunchToMap();
			StartSuite("SUITE A");
			Play.Run(1.5f);
			// One analytics event arrives once the first level has started.
			Assert.Equal(1, server.AnalyticsCount);
			Assert.True(Play.PlayRun(120));
			Play.Run(1.5f);
			// Finishing the five-level suite brings the total to seven events.
			Assert.Equal(7, server.AnalyticsCount);
		}
		// Restored outside the `using` block, so later tests see the earlier server setting.
		Environment.SetEnvironmentVariable("UNITY_WWW_SERVER", previous);
	}

	[Fact]
	public void OnlyABetterRunReplacesTheRecords() {
		PlayerPrefs.SetString("Player Name", "MTREC");
		LaunchToMap();
		RunSuite("SUITE A", 60);
		float slow = Game.recordsSaved[1, 4];
		// Starting from 0 makes this run faster than the one started at 60, so it sets a new
		// record.
		RunSuite("SUITE A", 0);
		Assert.True(Game.newRecord);
		float[] best = Enumerable.Range(0, 5).Select(j => Game.recordsSaved[1, j]).ToArray();
		Assert.True(best[4] < slow);
		// A slower run leaves every split and the saved final time as they were.
		RunSuite("SUITE A", 60);
		Assert.False(Game.newRecord);
		Assert.Equal(best, Enumerable.Range(0, 5).Select(j => Game.recordsSaved[1, j]));
		Assert.Equal(best[4], PlayerPrefs.GetFloat("Mode 1 Level 5"));
	}

	[Fact]
	public void UnlocksFollowTheTimeLimitsAndLockCounts() {
		PlayerPrefs.SetString("Player Name", "MTLOCK");
		LaunchToMap();
		HashSet<string> seen = WatchMessages();
		RunSuite("SUITE A", 300);
		// A finish over 5:00 unlocks only the first neighbours, at state 1, and advances SUITE A
		// to state 2.
		Assert.Equal(new[] { 2, 1, 1, 0 }, Map(4));
		Assert.Contains("FINISH IN UNDER 5:00\nTO UNLOCK MORE SUITES", seen);
		RunSuite("SUITE A", 150);
		// A finish between 2:30 and 5:00 moves SUITE A to 3 and B to 2.
		Assert.Equal(new[] { 3, 2, 1, 0 }, Map(4));
		Assert.Contains("FINISH IN UNDER 2:30\nTO UNLOCK ANOTHER PATH", seen);
		RunSuite("SUITE A", 0);
		Assert.Equal(new[] { 4, 2, 2, 0 }, Map(4));
		Assert.Contains("LEFTWARD IS EASIER\nRIGHTWARD IS HARDER", seen);
		// Two fast finishes of suite B take one lock off button 4, not both
		RunSuite("SUITE B", 0);
		RunSuite("SUITE B", 0);
		Assert.Equal(new[] { 4, 4, 2, 2, 1 }, Map(5));
		Assert.Equal(1, Game.mapButtonLockCount[4]);
		// One easy path and one hard path are now open from button 1.
		Assert.Equal(new[] { 1, 1 }, new[] { Game.mapPathEasy[1], Game.mapPathHard[1] });
	}

	[Fact]
	public void HeatmapNeedsEverySuiteGreenAndRedAlertATourUnderTenMinutes() {
		// Every suite except button 0 is already green, so finishing SUITE A green completes the
		// set.
		States(2, 4, 4, 4, 4, 4, 4, 4, 4, 4);
		PlayerPrefs.SetString("Player Name", "MTPAL");
		LaunchToMap();
		RunSuite("SUITE A", 0);
		Assert.Equal(GameMaster.PALETTE_HEATMAP, Game.currentPalette);
		// Switching to the heatmap palette also changes the game's green colour.
		Assert.Equal((Color)new Color32(70, 70, 255, 255), Game.gameColor_Green);
		Assert.Equal(1, PlayerPrefs.GetInt("Heatmap Palette Unlocked"));
		Assert.Equal(2, Game.mapButtonState[11]);
		// A 600 start ends at or over ten minutes, so the Red Alert palette stays locked.
		RunSuite("GRAND TOUR", 600);
		Assert.False(Game.paletteUnlocked[GameMaster.PALETTE_RED_ALERT]);
		RunSuite("GRAND TOUR", 0);
		Assert.Equal(GameMaster.PALETTE_RED_ALERT, Game.currentPalette);
		Assert.Equal(1, PlayerPrefs.GetInt("Red Alert Palette Unlocked"));
		Assert.Equal(2, Game.mapButtonState[10]);
	}

	[Fact]
	public void LeaderboardPagesAroundTheOwnRank() {
		PlayerPrefs.SetFloat("Mode 1 Level 5", 95.5f);
		States(2, 0, 0, 0, 0, 0, 0, 0, 0, 0, 2);
		LaunchToMap();
		// Thirteen scores, MTLA at 100 seconds up to MTLM at 112, so rank n has 99 + n seconds.
		for (int i = 0; i < 13; i++) Title.hsController.AddUserScore("MTL" + (char)('A' + i), 100 + i, "suite_lb");
		Play.Click("RecordsButton");
		// Each tuple is the player letter, the expected page offset and the row of the player's
		// own entry. G is rank 7, shown at offset 2 in the middle row 4; M is rank 13 on the last
		// full page at offset 3, row 9; B is rank 2 and the offset stops at 0, row 1.
		foreach (Tuple<char, int, int> open in new[] { Tuple.Create('G', 2, 4), Tuple.Create('M', 3, 9), Tuple.Create('B', 0, 1) }) {
			Game.playerName = "MTL" + open.Item1;
			Play.Click("LES BATARDS");
			Assert.Equal(open.Item2, Title.hsController.offset);
			Assert.Equal((open.Item2 + 1) + " MTL" + (char)('A' + open.Item2) + " 01:4" + open.Item2 + ".00", Line(0));
			Assert.True(Play.RunUntil(() => G("NameText-" + open.Item3).color == Color.white, 0.5f));
		}
		Play.Click("ScoresDownButton");
		// Paging down from offset 0 shows ranks 11 to 13, then empty rows.
		Assert.Equal("11 MTLK 01:50.00", Line(0));
		Assert.Equal("- - -", Line(3));
		Play.Click("ScoresUpButton");
		// One click already returns to 0; the second shows that the offset does not go below 0.
		Play.Click("ScoresUpButton");
		Assert.Equal(0, Title.hsController.offset);
		Play.Click("OptionsButton");
		Assert.False(Game.onRecordsScreen || Title.hsController.windowOpen);
	}

	[Fact]
	public void WithoutTheServerTheLeaderboardSaysSo() {
		Environment.SetEnvironmentVariable("UNITY_WWW_SERVER", Offline);
		PlayerPrefs.SetFloat("Mode 1 Level 5", 95.5f);
		LaunchToMap();
		Assert.Equal(0, Game.isInternetConnected);
		Play.Click("RecordsButton");
		Play.Click("SUITE A");
		Assert.True(Title.hsController.cantReachServer);
		Assert.Equal("CAN'T REACH SERVER.\nCHECK YOUR CONNECTION?", G("LoadingText").text);
	}
}
