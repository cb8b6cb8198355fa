/*
 * Checks the title scene: the splash fade, loading of saved settings at launch, the logo and star
 * animations, camera moves between screens, options and their saved keys, instruction panels, the
 * name display, and the camera size for two screen shapes. Most tests call `Launch` and then drive
 * clicks and frames through `Play`. `Stars` and `StarField` look through every hosted object
 * instead of searching the scene, because the star field is checked while it is inactive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class TitleTests : GameTest {
	static List<TitleScreenStar> Stars() {
		return Host.Objects().Select(g => g.GetComponent<TitleScreenStar>()).Where(s => s != null).ToList();
	}

	static GameObject StarField() {
		// `GameObject.Find` skips inactive objects, and the star field is inactive while the logo
		// animates.
		return Host.Objects().First(g => g.name == "Stars");
	}

	[Fact]
	public void SplashFadesOutAndInThenOpensTheTitle() {
		Host.Start();
		GUITexture fade = Find<GUITexture>("ScreenFade");
		List<float> alphas = new List<float>();
		// The fade's alpha is sampled each frame while the fade object exists; a destroyed object
		// tests false.
		Assert.True(Play.RunUntil(() => { if (fade) alphas.Add(fade.color.a); return Application.loadedLevel == Scenes.TITLE; }, 3));
		int clear = alphas.IndexOf(0f);
		// Nearly opaque at the second sample, fully clear later, then nearly opaque again: a fade
		// out followed by a fade back in.
		Assert.True(alphas[1] > 0.9f && clear > 0 && alphas.Skip(clear).Max() > 0.9f);
		Assert.NotNull(GameObject.Find("TitleMaster"));
	}

	[Fact]
	public void LaunchLoadsSavedStateChecksTheServerAndPlaysMusic() {
		PlayerPrefs.SetInt("Current Palette", 2);
		PlayerPrefs.SetInt("Heatmap Palette Unlocked", 1);
		PlayerPrefs.SetInt("Play Sounds", 1);
		PlayerPrefs.SetInt("Show Split Deltas", 1);
		PlayerPrefs.SetFloat("Drag Speed", 1.5f);
		PlayerPrefs.SetString("Player Name", "TTLOAD");
		PlayerPrefs.SetFloat("Mode 1 Level 5", 123f);
		PlayerPrefs.SetInt("Button State 1", GameMaster.MAP_BUTTON_STATE_UNLOCKED_RED);
		Launch();
		Assert.Equal(2, Game.currentPalette);
		// Palettes 0 and 1 are unlocked by default, 2 is unlocked by the heatmap key and 3 stays
		// locked.
		Assert.Equal(new[] { true, true, true, false }, Game.paletteUnlocked);
		// "Play Music" was never set, so music is off while the three set flags are on.
		Assert.True(!Game.playMusic && Game.playSounds && !Game.showSplitTimes && Game.showSplitDeltas);
		Assert.Equal(1.5f, Game.touchSensitivity);
		Assert.Equal("TTLOAD", Game.playerName);
		Assert.Equal(123f, Game.recordsSaved[1, 4]);
		Assert.Equal(GameMaster.MAP_BUTTON_STATE_UNLOCKED_RED, Game.mapButtonState[1]);
		Assert.Equal(1, Game.isInternetConnected);
		Assert.False(Game.musicLoop.isPlaying);
		Play.Run(0.1f);
		// The music loop starts within a few frames but at volume 0 because music is off.
		Assert.True(Game.musicLoop.isPlaying && Game.musicLoop.volume == 0);
	}

	[Fact]
	public void LogoAnimatesWhileStarsHideThenHovers() {
		Launch();
		Assert.Equal(0, Title.currentScreen);
		Assert.Equal(Title.screenPositions[0], Camera.main.transform.position);
		AnimateTiledTexture logo = Find<AnimateTiledTexture>("Logo");
		Material material = logo.renderer.sharedMaterial;
		Vector2 offset = material.GetTextureOffset("_MainTex");
		Play.Run(0.2f);
		Assert.Equal(1, logo.currentState);
		Assert.False(StarField().activeSelf);
		// The logo's texture offset changes as it steps through animation frames.
		Assert.NotEqual(offset, material.GetTextureOffset("_MainTex"));
		Assert.True(Play.RunUntil(() => logo.currentState == 2, 5));
		Assert.True(StarField().activeSelf);
		float y = logo.transform.position.y;
		Play.Run(0.3f);
		Assert.NotEqual(y, logo.transform.position.y);
	}

	[Fact]
	public void StarsFallWrapAndRecolourWithThePalette() {
		Launch();
		Assert.True(Play.RunUntil(() => StarField().activeSelf, 5));
		List<TitleScreenStar> stars = Stars();
		Assert.Equal(200, stars.Count);
		// With a camera size of 24 the edge is 26, so a wrapping star must leave from below -25.5
		// and reappear above 25.5.
		float edge = Camera.main.orthographicSize + 2;
		int wrapped = 0;
		for (int frame = 0; frame < 120; frame++) {
			float[] ys = stars.Select(s => s.transform.position.y).ToArray();
			Play.Step();
			for (int i = 0; i < ys.Length; i++) {
				float y = stars[i].transform.position.y;
				// Stars only fall, so a star that did not move down this frame must have wrapped
				// to the top.
				if (y < ys[i]) continue;
				wrapped++;
				Assert.True(ys[i] < 0.5f - edge && y > edge - 0.5f);
			}
		}
		Assert.True(wrapped > 0);
		Play.GoTo("PlayButton");
		Play.GoTo("OptionsButton");
		Play.Click("PaletteButton");
		Assert.Equal(Color.magenta, Game.gameColor_Red);
		Assert.True(stars.All(s => s.spriteRenderer.color == Color.magenta));
	}

	[Fact]
	public void TitlesFloatUpAndDown() {
		Launch();
		Transform[] titles = { GameObject.Find("InstructionsTitle").transform, GameObject.Find("OptionsTitle").transform };
		float[] start = titles.Select(t => t.position.y).ToArray();
		Play.Run(1);
		// After one second both titles are above their start, and 1.5 seconds later both are below
		// it.
		Assert.All(Enumerable.Range(0, 2), i => Assert.True(titles[i].position.y > start[i] + 0.2f));
		Play.Run(1.5f);
		Assert.All(Enumerable.Range(0, 2), i => Assert.True(titles[i].position.y < start[i] - 0.1f));
	}

	[Fact]
	public void ButtonsMoveTheCameraBetweenScreens() {
		Launch();
		foreach (var (button, screen) in new[] { ("PlayButton", 2), ("OptionsButton", 3), ("BackButton", 2), ("InstructionsButton", 1) }) {
			Vector3 from = Camera.main.transform.position;
			Play.Click(button);
			// The camera starts moving on the same frame as the click.
			Assert.True(Title.currentlyMoving && Camera.main.transform.position != from);
			Assert.True(Play.RunUntil(() => !Title.currentlyMoving, 3));
			Assert.Equal(screen, Title.currentScreen);
			Assert.Equal(screen, Game.titleScreenCurrentScreen);
			Assert.Equal(Title.screenPositions[screen], Camera.main.transform.position);
		}
	}

	[Fact]
	public void OptionsAreSavedShownAndCleared() {
		PlayerPrefs.SetInt("Current Palette", 0);
		PlayerPrefs.SetInt("Heatmap Palette Unlocked", 1);
		LaunchToMap();
		Play.GoTo("OptionsButton");
		Color red = Game.gameColor_Red, green = Game.gameColor_Green;
		// Each option starts off with a red ring; one click turns it on, saves 1 under its key and
		// turns the ring green.
		foreach (var (button, key, on) in new (string, string, Func<bool>)[] {
			("PlayMusicButton", "Play Music", () => Game.playMusic && Game.musicLoop.volume == 0.7f),
			("PlaySoundsButton", "Play Sounds", () => Game.playSounds),
			("ShowSplitsButton", "Show Split Times", () => Game.showSplitTimes),
			("ShowDeltasButton", "Show Split Deltas", () => Game.showSplitDeltas) }) {
			Assert.Equal(red, Ring(button).color);
			Play.Click(button);
			Assert.True(on());
			Assert.Equal(1, PlayerPrefs.GetInt(key));
			Assert.Equal(green, Ring(button).color);
		}
		string[] touch = { "TouchSettings1xButton", "TouchSettings2xButton", "TouchSettings3xButton" };
		float[] speeds = { 1, 1.5f, 2 };
		// The order 1, 2, 0 turns each button on once, so every step shows the newly chosen ring
		// green and the other two red.
		foreach (int i in new[] { 1, 2, 0 }) {
			Play.Click(touch[i]);
			Assert.Equal(speeds[i], Game.touchSensitivity);
			Assert.Equal(speeds[i], PlayerPrefs.GetFloat("Drag Speed"));
			Assert.All(Enumerable.Range(0, 3), j => Assert.Equal(j == i ? green : red, Ring(touch[j]).color));
		}
		// With the heatmap unlocked the palette cycles through three entries back to 0.
		foreach (int palette in new[] { 1, 2, 0 }) {
			Play.Click("PaletteButton");
			Assert.Equal(palette, Game.currentPalette);
			Assert.Equal(palette, PlayerPrefs.GetInt("Current Palette"));
		}
		TitleMaster title = Title;
		Play.Click("ClearDataButton");
		Play.Step();
		// Clearing data reloads the title, so the old `TitleMaster` reads as destroyed and the new
		// one starts at screen 0.
		Assert.True(title == null && Title.currentScreen == 0);
		Assert.False(PlayerPrefs.HasKey("Current Palette") || PlayerPrefs.HasKey("Drag Speed") || PlayerPrefs.HasKey("Heatmap Palette Unlocked"));
		Assert.True(Game.playSounds && !Game.paletteUnlocked[2]);
		Play.GoTo("PlayButton");
		Play.GoTo("OptionsButton");
		// After the clear the heatmap is locked again, so the palette cycles through only two
		// entries.
		foreach (int palette in new[] { 1, 0 }) {
			Play.Click("PaletteButton");
			Assert.Equal(palette, Game.currentPalette);
		}
	}

	[Fact]
	public void InstructionArrowsTurnPanelsAndHideAtTheEnds() {
		LaunchToMap();
		Play.GoTo("InstructionsButton");
		InstructionPanel panel = Find<InstructionPanel>("InstructionPanel");
		Assert.Null(GameObject.Find("InstructionLeftButton"));
		foreach (var (button, index, texture) in new[] { ("InstructionRightButton", 1, "B-1"), ("InstructionRightButton", 2, "C-1"), ("InstructionRightButton", 3, "D-1"), ("InstructionLeftButton", 2, "C-1"), ("InstructionLeftButton", 1, "B-1"), ("InstructionLeftButton", 0, "A-1") }) {
			Play.Click(button);
			Assert.Equal(index, panel.currentPanel);
			Assert.Equal("instruction panel " + texture, panel.renderer.material.mainTexture.name);
			// The left arrow exists only past panel 0 and the right arrow only before panel 3.
			Assert.Equal(index > 0, GameObject.Find("InstructionLeftButton") != null);
			Assert.Equal(index < 3, GameObject.Find("InstructionRightButton") != null);
		}
	}

	[Fact]
	public void TypedLettersShowInTheNameDisplay() {
		Launch();
		Title.SetCurrentScreen(8);
		Play.RunUntil(() => !Title.currentlyMoving, 5);
		Play.Type("TTNAME");
		Play.Step();
		TextMesh display = Find<TextMesh>("NameDisplay");
		Assert.Equal("TTNAME", display.text);
		Assert.True(display.renderer.enabled);
		// The typed name is shown after one frame, in the palette's green.
		Assert.Equal(Game.gameColor_Green, display.color);
	}

	[Fact]
	public void DJRemovesItself() {
		Host.Start();
		Play.Step();
		Assert.Equal(0, Application.loadedLevel);
		Assert.Null(GameObject.Find("DJ"));
	}

	[Fact]
	public void CameraSizeFollowsTheAspect() {
		Launch();
		// The default screen gives a camera size of 24, while 768 by 1024 gives 22.
		Assert.Equal(24, Camera.main.orthographicSize);
		Assert.Equal(0, Host.Exceptions);
		Host.Reset();
		Scenes.Register();
		Screen.width = 768;
		Screen.height = 1024;
		Launch();
		Assert.Equal(22, Camera.main.orthographicSize);
	}
}
