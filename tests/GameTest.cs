using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using ScoreServer;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the engine afresh with the example's scenes, against one server stand-in, and
/// ends by checking that the engine caught no exception.
/// </summary>
public abstract class GameTest : IDisposable {
	static GameServer server;

	protected GameTest() {
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		if (server == null) {
			server = new GameServer();
			server.Start();
		}
		Environment.SetEnvironmentVariable("UNITY_WWW_SERVER", server.Url);
		Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS", null);
		Host.Reset();
		// A test that ends mid-level leaves the level's orbs subscribed to this static event
		typeof(LevelMaster).GetField("onSwitchColors", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
		Host.quiet = true;
		Play.AfterFrame = null;
		Scenes.Register();
	}

	public virtual void Dispose() {
		Host.mouseButton = false;
		Assert.Equal(0, Host.Exceptions);
	}

	protected static GameMaster Game { get { return Play.Game; } }
	protected static TitleMaster Title { get { return Play.Title; } }

	/// <summary>Starts at the splash and waits for the title screen.</summary>
	protected static void Launch() {
		Host.Start();
		Assert.True(Play.RunUntil(() => Application.loadedLevel == Scenes.TITLE, 5));
		Play.Step();
	}

	/// <summary>Launches and goes to the stage select map.</summary>
	protected static void LaunchToMap() {
		Launch();
		Play.GoTo("PlayButton");
	}

	/// <summary>From the map, starts a suite and waits for its first level.</summary>
	protected static void StartSuite(string button) {
		Play.Click(button);
		Assert.True(Play.RunUntil(() => Application.loadedLevel != Scenes.TITLE, 5));
		Play.Step();
	}

	protected static T Find<T>(string name) where T : Component {
		return GameObject.Find(name).GetComponent<T>();
	}

	/// <summary>The ring that a map or option button shows around itself.</summary>
	protected static SpriteRenderer Ring(string button) {
		return GameObject.Find(button).transform.Find("ButtonRing").GetComponent<SpriteRenderer>();
	}

	protected static string Message {
		get { GUIText text = Game.messageText.guiText; return text.enabled ? text.text : null; }
	}
}
