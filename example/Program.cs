// One scripted session of the game, played through input only, printing what the screen shows.
using System;
using System.Globalization;
using System.Linq;
using ScoreServer;
using UnityEngine;

static class Program {
	/// <summary>
	/// The scene and title screen that Report last printed; they start at -1 so that the first
	/// scene and the first screen seen are printed.
	/// </summary>
	static int scene = -1;
	static int screen = -1;
	static string message;
	static float levelEnd;

	static int Main() {
		// Invariant culture keeps Clock's output the same on every machine, e.g. 75.5 seconds
		// prints as 01:15.50 with a point, not a comma.
		CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		GameServer server = null;
		// Starts the in-process score server only when no address is set; Start returns the
		// loopback URL, which is stored for the game, and the server is stopped at the end.
		if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("UNITY_WWW_SERVER"))) {
			server = new GameServer();
			Environment.SetEnvironmentVariable("UNITY_WWW_SERVER", server.Start());
		}
		Console.WriteLine("game server: " + Environment.GetEnvironmentVariable("UNITY_WWW_SERVER"));

		Host.Reset();
		Scenes.Register();
		Play.AfterFrame = Report;
		Host.Start();
		Report();

		// Each RunUntil stops after its limit (5 s is 300 frames), and its result is ignored here,
		// so the script goes on either way.
		Play.RunUntil(() => Application.loadedLevel == Scenes.TITLE, 5);
		Play.RunUntil(() => GameObject.Find("Logo").GetComponent<AnimateTiledTexture>().currentState == 2, 10);
		Console.WriteLine("logo animated and hovering; stars shown: " + (GameObject.Find("Stars") != null));

		Play.GoTo("PlayButton");
		Console.WriteLine("map: " + Play.MapStates());

		PlaySuite("SUITE A");
		// Screen 8 is the name-entry camera position in Scenes' screenPositions, and screen 2 is
		// the stage map.
		Play.RunUntil(() => Play.Title.currentScreen == 8 && !Play.Title.currentlyMoving, 15);
		Console.WriteLine("map after the run: " + Play.MapStates());

		Console.WriteLine("entering the name PILOT");
		Play.Type("PILOT");
		Play.Click("NameOKButton");
		Play.RunUntil(() => Play.Title.currentScreen == 2 && !Play.Title.currentlyMoving, 10);
		Console.WriteLine("player name: " + PlayerPrefs.GetString("Player Name"));

		PlaySuite("SUITE A");
		Play.RunUntil(() => !Play.Game.lockButtons, 15);

		Play.Click("RecordsButton");
		Play.Run(0.5f);
		Play.Click("SUITE A");
		Play.Run(1);
		Console.WriteLine("leaderboard for suite A (own rank " + GameObject.Find("HSController").GetComponent<HSController>().rank + "):");
		foreach (string line in Play.VisibleTexts().Where(t => t.StartsWith("RankText") || t.StartsWith("NameText") || t.StartsWith("ScoreText")))
			Console.WriteLine("  " + line);
		Play.Click("RecordsButton");
		Play.Run(0.5f);

		GameMaster game = Play.Game;
		Console.WriteLine("records, suite A: " + string.Join(" ", Enumerable.Range(0, 5).Select(i => Play.Clock(game.recordsSaved[1, i]))));
		Console.WriteLine("map: " + Play.MapStates());
		Console.WriteLine("exceptions: " + Host.Exceptions);
		if (server != null) server.Stop();
		return Host.Exceptions == 0 ? 0 : 1;
	}

	/// <summary>
	/// Starts a suite from the map, waits up to 5 s for a level scene, steers until the title
	/// returns or 600 s pass, then runs one more second before reading the time.
	/// </summary>
	static void PlaySuite(string suite) {
		Console.WriteLine("starting " + suite);
		Play.Click(suite);
		Play.RunUntil(() => Application.loadedLevel != Scenes.TITLE, 5);
		Play.PlayRun(600);
		Play.Run(1);
		Console.WriteLine("run time " + Play.Clock(Play.Game.currentTime) + (Play.Game.newRecord ? ", a new record" : ""));
	}

	static void Report() {
		// A scene change also resets screen, so the title's screen is printed again on entering
		// the title.
		if (Application.loadedLevel != scene) {
			scene = Application.loadedLevel;
			Console.WriteLine("== scene " + scene + " " + Application.loadedLevelName);
			screen = -1;
		}
		GameObject holder = GameObject.Find("GameMaster");
		if (holder == null) return;
		GameMaster game = holder.GetComponent<GameMaster>();
		GUIText text = game.messageText != null ? game.messageText.guiText : null;
		// A hidden or missing message counts as null, so showing the same text again after it was
		// hidden prints it once more.
		string shown = text != null && text.enabled ? text.text : null;
		if (shown != message) {
			message = shown;
			if (shown != null) Console.WriteLine("[message] " + shown.Replace("\n", " / "));
		}
		if (scene == Scenes.TITLE) {
			if (game.titleScreenCurrentScreen != screen) {
				screen = game.titleScreenCurrentScreen;
				Console.WriteLine("[title] screen " + screen);
			}
		}
		else if (game.levelEndTimer > levelEnd + 1f && game.currentLevel > 0) {
			Console.WriteLine("[level end] " + string.Join(" | ", Play.VisibleTexts().Select(t => t.Substring(t.IndexOf(": ") + 2))));
		}
		levelEnd = game.levelEndTimer;
	}
}
