// The player's side of the host: touches the screen as a person would (clicks buttons, drags the
// piece toward the nearest green orb), and reads back what the screen shows.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class Play {
	/// <summary>Called after every frame that Play steps, e.g. to print what changed.</summary>
	public static Action AfterFrame;

	public static GameMaster Game { get { return GameObject.Find("GameMaster").GetComponent<GameMaster>(); } }
	public static TitleMaster Title { get { return GameObject.Find("TitleMaster").GetComponent<TitleMaster>(); } }

	public static void Step() {
		Host.Step();
		if (AfterFrame != null) AfterFrame();
	}

	public static void Run(float seconds) {
		for (int frames = (int)Math.Round(seconds * 60); frames > 0; frames--) Step();
	}

	public static bool RunUntil(Func<bool> condition, float maxSeconds) {
		for (int frames = (int)Math.Round(maxSeconds * 60); !condition(); frames--) {
			if (frames <= 0) return false;
			Step();
		}
		return true;
	}

	/// <summary>Puts the pointer over a world point (Unity's mouse position has z 0).</summary>
	public static void PointAt(Vector3 world) {
		Vector3 screen = Camera.main.WorldToScreenPoint(world);
		Host.mousePosition = new Vector3(screen.x, screen.y, 0);
	}

	public static void Click(GameObject target) {
		PointAt(target.transform.position);
		Host.mouseButton = true;
		Step();
		Host.mouseButton = false;
		Step();
	}

	public static void Click(string name) {
		GameObject target = GameObject.Find(name);
		if (target == null) throw new InvalidOperationException("nothing named " + name + " on screen");
		Click(target);
	}

	public static void ClickLetter(char letter) {
		Click(Host.Objects().First(g => g.name == "LetterButton" && g.GetComponent<TitleScreenButtons>().letter == letter.ToString()));
	}

	public static void Type(string name) {
		foreach (char letter in name) ClickLetter(letter);
	}

	/// <summary>Moves to the title's map and waits for the camera.</summary>
	public static void GoTo(string button) {
		Click(button);
		RunUntil(() => !Title.currentlyMoving, 5);
	}

	/// <summary>The nearest orb the player may collect now.</summary>
	public static BaseEnemy NearestGreen(Vector3 from) {
		return Host.Objects().Select(g => g.GetComponent<BaseEnemy>())
			.Where(e => e != null && e.currentColor == 2 && !e.isCollected && !e.isMereTarget)
			.OrderBy(e => Vector3.Distance(e.transform.position, from)).FirstOrDefault();
	}

	static GameObject steered;

	/// <summary>One frame of play: holds the pointer down and drags the piece toward the nearest green orb.</summary>
	public static void Steer(float speed) {
		GameObject player = GameObject.Find("Player");
		if (player == null || Camera.main == null) {
			Host.mouseButton = false;
			Step();
			return;
		}
		Vector3 position = player.transform.position;
		if (player != steered) {
			// A new level: lift the finger, then touch again
			steered = player;
			Host.mouseButton = false;
		}
		else if (!Host.mouseButton) {
			PointAt(position);
			Host.mouseButton = true;
		}
		else {
			BaseEnemy target = NearestGreen(position);
			Vector3 pointer = Camera.main.ScreenToWorldPoint(Host.mousePosition);
			Vector3 goal = target != null ? target.transform.position : new Vector3(0, 6, 0);
			Vector3 move = goal - position;
			move.z = 0;
			if (move.magnitude > speed) move = move.normalized * speed;
			PointAt(pointer + move);
		}
		Step();
	}

	/// <summary>Plays until the run is over and the title is back, or the time runs out.</summary>
	public static bool PlayRun(float maxSeconds) {
		bool done = RunUntil(() => { bool title = Application.loadedLevel == Scenes.TITLE; if (!title) Steer(0.5f); return title; }, maxSeconds);
		Host.mouseButton = false;
		return done;
	}

	/// <summary>The texts on screen now: the enabled GUI texts, by object name.</summary>
	public static List<string> VisibleTexts() {
		List<string> texts = new List<string>();
		foreach (GameObject g in Host.Objects()) {
			if (!g.activeInHierarchy) continue;
			GUIText gui = g.guiText;
			if (gui != null && gui.enabled && !string.IsNullOrEmpty(gui.text)) texts.Add(g.name + ": " + gui.text.Replace("\n", " / "));
		}
		return texts;
	}

	public static string MapStates() {
		GameMaster game = Game;
		return string.Join(" ", Enumerable.Range(0, 12).Select(i => Scenes.MapButtonNames[i].Replace("SUITE ", "") + "=" + game.mapButtonState[i]));
	}

	public static string Clock(float seconds) {
		int minutes = (int)Math.Floor(seconds / 60f);
		return string.Format("{0:00}:{1:00.00}", minutes, seconds - minutes * 60);
	}
}
