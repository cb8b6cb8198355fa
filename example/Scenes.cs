// The host's part: what Unity's editor would hold for this game (the build list, each scene's
// objects with their inspector values, and the prefabs loaded by name), built in code.
using System;
using UnityEngine;

/// <summary>
/// Program calls Register before Host.Start. The builders handed to Host.AddScene then place each
/// scene's objects by name and position. Play looks objects up by these same names.
/// </summary>
public static class Scenes {
	/// <summary>
	/// The build list puts levels 1 to 73 below TUTORIAL, the five tutorials at 74 to 78 and the
	/// title at 79, matching the names given in Register.
	/// </summary>
	public const int TITLE = 79;
	public const int TUTORIAL = 74;

	// Camera position of each title screen, by screen number (unused numbers share the map's)
	static readonly Vector3 TitleScreen = new Vector3(0, 0, -30);
	static readonly Vector3 InstructionsScreen = new Vector3(-40, 0, -30);
	/// <summary>
	/// Every title screen sits 40 units apart in x or 60 in y. Objects are placed at a screen's
	/// camera position plus z 30, which puts them at z 0, in front of a camera at z -30.
	/// </summary>
	static readonly Vector3 MapScreen = new Vector3(0, -60, -30);
	static readonly Vector3 OptionsScreen = new Vector3(40, 0, -30);
	static readonly Vector3 ServerScreen = new Vector3(40, -60, -30);
	static readonly Vector3 NameScreen = new Vector3(-40, -60, -30);
	static readonly Vector3 ReviewScreen = new Vector3(80, -60, -30);

	/// <summary>
	/// The index of each name is also that map button's identity. Play.MapStates pairs the same
	/// index with mapButtonState.
	/// </summary>
	public static readonly string[] MapButtonNames = {
		"SUITE A", "SUITE B", "SUITE C", "SUITE D", "SUITE E", "SUITE F", "SUITE G", "SUITE H", "SUITE I", "SUITE J", "LES BATARDS", "GRAND TOUR"
	};

	/// <summary>
	/// These are kept so that the builders can hand them to GameMaster, HSController and the
	/// spawners.
	/// </summary>
	static GameObject guiTextPrefab, pauseButtonPrefab, starPrefab, circlerPrefab;
	static AudioClip clip;

	/// <summary>Registers the prefabs and the build list.</summary>
	public static void Register() {
		// The clip is loaded ahead of the prefab factories. Button and Orb call Sound, so every
		// AudioSource they add gets this shared clip.
		clip = (AudioClip)Resources.Load("collect");
		guiTextPrefab = Host.AddPrefab("BaseGUIText", () => { GameObject g = new GameObject(); g.AddComponent<GUIText>(); return g; });
		pauseButtonPrefab = Host.AddPrefab("PauseButton", () => Button("PauseButton", 13, Vector3.zero, null, 0));
		starPrefab = Host.AddPrefab("Star", () => { GameObject g = new GameObject(); g.AddComponent<SpriteRenderer>(); g.AddComponent<TitleScreenStar>(); g.transform.localScale = new Vector3(0.05f, 0.05f, 1); return g; });
		// The circler prefab is a red-coloured orb of size 1.5. Each spawner in Register's levels
		// receives it as objectToSpawn and sets its own currentColor.
		circlerPrefab = Host.AddPrefab("Circler", () => Orb<Circler>("Circler", Vector3.zero, 0, 1.5f));
		Host.AddPrefab("ButtonRing", () => { GameObject g = new GameObject(); g.AddComponent<SpriteRenderer>(); return g; });
		Host.AddPrefab("MapScreenTimeDisplay", () => { GameObject g = new GameObject(); g.AddComponent<MeshRenderer>(); g.AddComponent<TextMesh>().fontSize = 50; return g; });
		// An empty parent holding two sprite children, MapPathLeft and MapPathRight.
		Host.AddPrefab("MapPath", () => {
			GameObject g = new GameObject();
			foreach (string side in new[] { "MapPathLeft", "MapPathRight" }) {
				GameObject path = new GameObject(side);
				path.AddComponent<SpriteRenderer>();
				path.transform.parent = g.transform;
			}
			return g;
		});
		Host.AddPrefab("PauseMenuButtons", () => {
			GameObject g = new GameObject();
			// The three pause buttons are stacked 5 units apart and parented to one object.
			Button("PauseButtonResume", 13, new Vector3(0, 5, 0), "RESUME", 40).transform.parent = g.transform;
			Button("PauseButtonRetry", 13, new Vector3(0, 0, 0), "RETRY", 40).transform.parent = g.transform;
			Button("PauseButtonQuit", 13, new Vector3(0, -5, 0), "QUIT", 40).transform.parent = g.transform;
			return g;
		});

		Host.AddScene(0, "000-splash", BuildSplash);
		// Each closure captures its own copy, level or part. The for variable i is shared by every
		// pass, so capturing it directly would give all the builders its final value. Example
		// names: level 7 gives "007-level", and i 4 gives scene 78, "078-tutorial-5".
		for (int i = 1; i < TUTORIAL; i++) {
			int level = i;
			Host.AddScene(level, string.Format("{0:000}-level", level), () => BuildLevel(level));
		}
		for (int i = 0; i < 5; i++) {
			int part = i + 1;
			Host.AddScene(TUTORIAL + i, string.Format("{0:000}-tutorial-{1}", TUTORIAL + i, part), () => BuildTutorial(part));
		}
		Host.AddScene(TITLE, "079-title", BuildTitle);
	}

	static GameObject Make(string name, Vector3 position) {
		GameObject g = new GameObject(name);
		g.transform.position = position;
		return g;
	}

	static T With<T>(GameObject g) where T : Component { return g.AddComponent<T>(); }

	/// <summary>
	/// With orthographicSize 24, the view spans 48 world units in height around the camera, and 48
	/// times the aspect ratio in width.
	/// </summary>
	static void MakeCamera(Vector3 position) {
		Camera camera = With<Camera>(Make("Main Camera", position));
		camera.orthographicSize = 24;
	}

	/// <summary>
	/// Each call adds a new AudioSource, so calling it several times on one object gives several
	/// independent sources, as BuildTitle does for GameMaster.
	/// </summary>
	static AudioSource Sound(GameObject g) {
		AudioSource source = g.AddComponent<AudioSource>();
		source.clip = clip;
		return source;
	}

	/// <summary>
	/// GUIText positions are in viewport units, so (0.01, 0.01) is near the bottom-left corner of
	/// the screen.
	/// </summary>
	static GUIText Text(string name, Vector3 viewportPosition) {
		return With<GUIText>(Make(name, viewportPosition));
	}

	static TextMesh Label(string name, Vector3 position, string text) {
		GameObject g = Make(name, position);
		g.AddComponent<MeshRenderer>();
		TextMesh mesh = g.AddComponent<TextMesh>();
		mesh.text = text;
		return mesh;
	}

	/// <summary>
	/// Buttons are scaled by 3 and carry a SphereCollider, the only collider shape the stub's
	/// Physics.Raycast tests. A null text gives a button with no caption.
	/// </summary>
	static GameObject Button(string name, int identity, Vector3 position, string text, int textSize) {
		GameObject g = Make(name, position);
		g.transform.localScale = new Vector3(3, 3, 1);
		g.AddComponent<SpriteRenderer>();
		g.AddComponent<SphereCollider>();
		Sound(g);
		TitleScreenButtons button = g.AddComponent<TitleScreenButtons>();
		button.identity = identity;
		button.glyph = new Sprite();
		button.buttonTextString = text;
		button.buttonTextSize = textSize;
		return g;
	}

	/// <summary>
	/// Size scales x and y. With the collider's default radius of 0.5, the world radius is half the
	/// size, e.g. 0.75 for a size of 1.5. Colour 2 is what Play.NearestGreen treats as collectable.
	/// </summary>
	static GameObject Orb<T>(string name, Vector3 position, int color, float size) where T : BaseEnemy {
		GameObject g = Make(name, position);
		g.transform.localScale = new Vector3(size, size, 1);
		g.AddComponent<SpriteRenderer>();
		g.AddComponent<SphereCollider>();
		Sound(g);
		g.AddComponent<T>().currentColor = color;
		return g;
	}

	static void BuildSplash() {
		MakeCamera(new Vector3(0, 0, -30));
		// The splash scene is scene 0. It has its own camera, a loading label, a screen fade
		// placed at the viewport centre, and the DJ object.
		Make("Quad", Vector3.zero).AddComponent<MeshRenderer>();
		Label("LoadingMessage", new Vector3(0, -10, 0), "LOADING...");
		GameObject fade = Make("ScreenFade", new Vector3(0.5f, 0.5f, 0));
		fade.AddComponent<GUITexture>();
		fade.AddComponent<ScreenFade>().fadeTime = 0.5f;
		Make("DJ", Vector3.zero).AddComponent<DJ>();
	}

	static void BuildTitle() {
		MakeCamera(TitleScreen);
		// The GameMaster object gets four AudioSources from four Sound calls, and three of them
		// are assigned to its fields.
		GameObject master = Make("GameMaster", Vector3.zero);
		Sound(master);
		GameMaster gameMaster = master.AddComponent<GameMaster>();
		gameMaster.soundClick = Sound(master);
		gameMaster.musicStart = Sound(master);
		gameMaster.musicLoop = Sound(master);
		gameMaster.BaseGUIText = guiTextPrefab;
		gameMaster.pauseButtonPrefab = pauseButtonPrefab;
		gameMaster.touchSensitivity = 1;
		MakeFpsCounter();

		// Title screen: the animated logo, the star field and two buttons
		GameObject logo = Make("Logo", TitleScreen + new Vector3(0, 10, 30));
		// In the stub, Shader.Find always returns a shader, so this material always has one.
		logo.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Unlit/Transparent"));
		AnimateTiledTexture animation = logo.AddComponent<AnimateTiledTexture>();
		animation.animTextures = new[] { new Texture(), new Texture(), new Texture(), new Texture(), null };
		animation.paletteTextures = new[] { new Texture(), new Texture(), new Texture(), new Texture() };
		animation.hoverHeight = 0.5f;
		animation.hoverSpeed = 2f;
		With<CreateTitleScreenStars>(Make("StarField", Vector3.zero)).star = starPrefab;
		// With TitleScreen at z -30 and the offset at z 30, PlayButton lands at (0, -6, 0), the z
		// of every title object.
		Button("PlayButton", 13, TitleScreen + new Vector3(0, -6, 30), "PLAY", 40);
		Button("TutorialButton", 13, TitleScreen + new Vector3(0, -13, 30), "TUTORIAL", 40);

		// Instructions
		GameObject panel = Make("InstructionPanel", InstructionsScreen + new Vector3(0, 4, 30));
		panel.AddComponent<MeshRenderer>();
		InstructionPanel instructions = panel.AddComponent<InstructionPanel>();
		instructions.leftButton = Button("InstructionLeftButton", 13, InstructionsScreen + new Vector3(-8, -12, 30), null, 0);
		instructions.rightButton = Button("InstructionRightButton", 13, InstructionsScreen + new Vector3(8, -12, 30), null, 0);
		Button("BackButton", 13, InstructionsScreen + new Vector3(0, -19, 30), "BACK", 40);
		Floating("InstructionsTitle", InstructionsScreen + new Vector3(0, 19, 30), "HOW TO PLAY");

		// Stage select map: suites A-J in pairs down the map, then Les Batards and Gran Turismo
		for (int i = 0; i < 12; i++) {
			// The map buttons are laid out in two columns, 6 units apart in y. For example, i 0 is
			// at (-5, 16), i 1 at (5, 16), i 2 at (-5, 10) and i 11 at (5, -14), all relative to
			// MapScreen.
			Vector3 place = new Vector3(i % 2 == 0 ? -5 : 5, 16 - (i / 2) * 6, 30);
			GameObject mapButton = Button(MapButtonNames[i], i, MapScreen + place, null, 0);
			// Every map button gets this same lock message.
			mapButton.GetComponent<TitleScreenButtons>().lockMessage = "FINISH THE SUITES\nBEFORE IT IN UNDER 5:00";
		}
		Button("RecordsButton", 13, MapScreen + new Vector3(-9, -20, 30), "RECORDS", 40);
		Button("OptionsButton", 13, MapScreen + new Vector3(0, -20, 30), "OPTIONS", 40);
		Button("InstructionsButton", 13, MapScreen + new Vector3(9, -20, 30), "HELP", 40);
		Button("ScoresUpButton", 13, MapScreen + new Vector3(11, 8, 30), null, 0);
		Button("ScoresDownButton", 13, MapScreen + new Vector3(11, -8, 30), null, 0);

		// Options
		string[] toggles = { "TouchSettings1xButton", "TouchSettings2xButton", "TouchSettings3xButton", "PlayMusicButton", "PlaySoundsButton", "ShowSplitsButton", "ShowDeltasButton" };
		for (int i = 0; i < toggles.Length; i++) {
			// The first three toggles sit in a row at x -7, 0 and 7, with y 14. The rest are in
			// pairs: i 3 at (-5, 8), i 4 at (5, 8), i 5 at (-5, 1) and i 6 at (5, 1).
			Button(toggles[i], 14, OptionsScreen + new Vector3(i < 3 ? (i - 1) * 7 : (i % 2 == 0 ? 5 : -5), i < 3 ? 14 : 8 - ((i - 3) / 2) * 7, 30), null, 0);
		}
		Button("PaletteButton", 13, OptionsScreen + new Vector3(-5, -8, 30), "PALETTE", 40);
		Button("ClearDataButton", 13, OptionsScreen + new Vector3(5, -8, 30), "CLEAR DATA", 40);
		// Four objects are named BackButton, one per screen, so finding one by its name alone does
		// not pick a particular screen's button.
		Button("BackButton", 13, OptionsScreen + new Vector3(0, -19, 30), "BACK", 40);
		Floating("OptionsTitle", OptionsScreen + new Vector3(0, 19, 30), "OPTIONS");

		// Can't reach the server; review prompt
		Label("ServerMessage", ServerScreen + new Vector3(0, 6, 30), "CAN'T REACH THE SERVER");
		Button("BackButton", 13, ServerScreen + new Vector3(0, -10, 30), "BACK", 40);
		Label("ReviewMessage", ReviewScreen + new Vector3(0, 6, 30), "ENJOYING THE GAME?");
		Button("BackButton", 13, ReviewScreen + new Vector3(0, -10, 30), "BACK", 40);

		// Name entry: a keyboard of letters, erase and OK
		for (int i = 0; i < 26; i++) {
			// The keys are laid out six per row, 4 units apart. For example, A is at (-10, 8), F
			// at (10, 8), G at (-10, 4) and Z at (-6, -8). Play.ClickLetter tells them apart by
			// the letter field, since they all share one name.
			GameObject key = Button("LetterButton", 13, NameScreen + new Vector3(-10 + (i % 6) * 4, 8 - (i / 6) * 4, 30), null, 0);
			key.transform.localScale = new Vector3(2, 2, 1);
			key.GetComponent<TitleScreenButtons>().letter = ((char)('A' + i)).ToString();
		}
		Button("NameEraseButton", 13, NameScreen + new Vector3(-6, -16, 30), null, 0);
		Button("NameOKButton", 13, NameScreen + new Vector3(6, -16, 30), "OK", 40);
		// NameDisplay starts empty, and its TextDisplay is handed to TitleMaster.
		GameObject nameDisplay = Label("NameDisplay", NameScreen + new Vector3(0, 16, 30), "").gameObject;
		TextDisplay display = nameDisplay.AddComponent<TextDisplay>();

		// Leaderboard
		HSController scores = With<HSController>(Make("HSController", Vector3.zero));
		scores.BaseGUIText = guiTextPrefab;

		GameObject titleMaster = Make("TitleMaster", Vector3.zero);
		TitleMaster title = titleMaster.AddComponent<TitleMaster>();
		title.soundSwitch = Sound(titleMaster);
		title.soundChime = Sound(titleMaster);
		title.nameDisplay = display;
		title.hsController = scores;
		title.instructionPanel = instructions;
		// Indexed by screen number: 0 is the title, 1 instructions, 2 the map, 3 options, 6 the
		// server message, 8 name entry and 10 the review prompt. Numbers 4, 5, 7 and 9 reuse the
		// map's position.
		title.screenPositions = new[] { TitleScreen, InstructionsScreen, MapScreen, OptionsScreen, MapScreen, MapScreen, ServerScreen, MapScreen, NameScreen, MapScreen, ReviewScreen };
	}

	static void Floating(string name, Vector3 position, string text) {
		TitleFloat title = Label(name, position, text).gameObject.AddComponent<TitleFloat>();
		title.hoverHeight = 0.3f;
		title.hoverSpeed = 1.5f;
	}

	static void MakeFpsCounter() {
		Text("FPScounter", new Vector3(0.01f, 0.01f, 0)).gameObject.AddComponent<HUDFPS>();
	}

	/// <summary>
	/// Levels and tutorials share this setup. The Player object, named as Play.Steer looks for it,
	/// starts at the origin, the centre of the colour rings, with PlayerMesh as its child.
	/// </summary>
	static void LevelObjects() {
		MakeCamera(new Vector3(0, 0, -30));
		GameObject master = Make("LevelMaster", Vector3.zero);
		LevelMaster levelMaster = master.AddComponent<LevelMaster>();
		levelMaster.soundSwitch = Sound(master);
		levelMaster.soundComplete = Sound(master);
		GameObject player = Make("Player", Vector3.zero);
		player.AddComponent<SphereCollider>();
		Sound(player);
		player.AddComponent<Player>().dragAnywhereEnabled = true;
		GameObject mesh = Make("PlayerMesh", Vector3.zero);
		mesh.AddComponent<MeshRenderer>();
		mesh.transform.parent = player.transform;
		Make("Background", Vector3.zero).AddComponent<MeshRenderer>();
		MakeFpsCounter();
	}

	// Each level keeps its colours in rings about the centre, where the player starts: green
	// inside, yellow in the middle, red outside, so the greens of each phase lie closest.
	const float GREEN = 3.5f, YELLOW = 7.5f, RED = 12f;

	static void BuildLevel(int level) {
		LevelObjects();
		// Layouts repeat every five levels. For example, levels 1, 6 and 11 take case 0, levels 5
		// and 10 take the default, and level 73 gives (73 - 1) % 5 = 2.
		switch ((level - 1) % 5) {
			case 0:
				Grid(2, 3, 2.5f, 3f);
				Circle("Ring", 1, YELLOW, 8, null);
				Plain(0, RED, 6);
				break;
			case 1:
				Spiral(2, 8, 0.6f);
				// The ring's spawner object is the target handed to Ellipse.
				GameObject ring = Circle("Ring", 1, YELLOW, 6, null);
				Ellipse(1, ring, 6);
				Blade(0, RED, 6);
				break;
			case 2:
				Triangle(2, 4.2f, 2);
				Blade(1, YELLOW, 5);
				// The red pulse ring's radii are 11.2 and 12.3, just around RED.
				Pulsing(0, RED, 10, RED - 0.8f, RED + 0.3f);
				break;
			case 3:
				Columns(2, 2, 3, 2.2f, 2.6f);
				// The centre orb is green but marked as a mere target, so Play.NearestGreen skips
				// it. It serves as the target of the yellow followers.
				GameObject centre = Orb<BaseEnemy>("Centre", Vector3.zero, 2, 1f);
				centre.GetComponent<BaseEnemy>().isMereTarget = true;
				Circle("Followers", 1, YELLOW, 8, centre);
				Plain(0, RED, 8);
				break;
			default:
				Plain(2, GREEN, 4);
				Circle("Ring", 1, YELLOW, 8, null);
				Circle("Outer", 0, RED, 8, null);
				break;
		}
	}

	/// <summary>
	/// Parts 1 and 2 have no orbs. Parts 3 to 5 have four greens, and part 4 adds six yellows.
	/// </summary>
	static void BuildTutorial(int part) {
		LevelObjects();
		if (part >= 3) Plain(2, GREEN, 4);
		if (part == 4) Plain(1, YELLOW, 6);
	}

	/// <summary>
	/// The orbs are evenly spaced on a circle starting at angle 0. For example, count 4 and radius
	/// 3.5 give roughly (3.5, 0), (0, 3.5), (-3.5, 0) and (0, -3.5).
	/// </summary>
	static void Plain(int color, float radius, int count) {
		for (int i = 0; i < count; i++) {
			float angle = i * 2 * Mathf.PI / count;
			Orb<BaseEnemy>("Orb", new Vector3(radius * Mathf.Cos(angle), radius * Mathf.Sin(angle), 0), color, 1.5f);
		}
	}

	/// <summary>
	/// Each spawner sits at the origin with a scale of 1.5.
	/// </summary>
	static GameObject Spawner(string name) {
		GameObject g = Make(name, Vector3.zero);
		g.transform.localScale = new Vector3(1.5f, 1.5f, 1);
		return g;
	}

	/// <summary>
	/// The spawner object is returned so that it can serve as another spawner's target.
	/// </summary>
	static GameObject Circle(string name, int color, float radius, int count, GameObject target) {
		GameObject g = Spawner(name);
		SpawnCircle s = g.AddComponent<SpawnCircle>();
		s.spawnOnAwake = true; s.objectToSpawn = circlerPrefab; s.circleName = name; s.target = target;
		s.currentColor = color; s.numOfUnits = count; s.radius = radius; s.rotationSpeed = 0.3f; s.ellipseRatio = 1;
		return g;
	}

	static void Pulsing(int color, float radius, int count, float small, float large) {
		SpawnCircle s = Circle("Pulse", color, radius, count, null).GetComponent<SpawnCircle>();
		s.radiusSmall = small; s.radiusLarge = large; s.pulseRate = 0.5f;
	}

	static void Ellipse(int color, GameObject ring, int count) {
		SpawnEllipseCircle s = With<SpawnEllipseCircle>(Spawner("Swing"));
		s.spawnOnAwake = true; s.objectToSpawn = circlerPrefab; s.circleName = "Swing"; s.target = ring;
		s.currentColor = color; s.numOfUnits = count; s.radius = 1f; s.ellipseRotationSpeed = 0; s.rotationSpeed = 1.5f;
	}

	static void Blade(int color, float radius, int count) {
		SpawnBlade s = With<SpawnBlade>(Spawner("Blade"));
		s.spawnOnAwake = true; s.objectToSpawn = circlerPrefab; s.circleName = "Blade";
		s.currentColor = color; s.numOfUnits = count; s.radius = radius; s.rotationSpeed = 0.2f;
	}

	static void Grid(int color, int size, float small, float large) {
		SpawnGrid s = With<SpawnGrid>(Spawner("Grid"));
		s.spawnOnAwake = true; s.objectToSpawn = circlerPrefab; s.circleName = "Grid";
		s.currentColor = color; s.size = size; s.spacingSmall = small; s.spacingLarge = large; s.pulseTime = 2f; s.rotationSpeed = 0.3f;
	}

	static void Columns(int color, int x, int y, float small, float large) {
		SpawnColumns s = With<SpawnColumns>(Spawner("Columns"));
		s.spawnOnAwake = true; s.objectToSpawn = circlerPrefab; s.circleName = "Columns";
		s.currentColor = color; s.xSize = x; s.ySize = y; s.xSpacingSmall = small; s.xSpacingLarge = large; s.ySpacingSmall = small; s.ySpacingLarge = large;
		s.pulseTime = 2f; s.rotationSpeed = 0.3f;
	}

	static void Spiral(int color, int count, float scale) {
		SpawnSpiral s = With<SpawnSpiral>(Spawner("Spiral"));
		s.spawnOnAwake = true; s.objectToSpawn = circlerPrefab; s.circleName = "Spiral";
		s.currentColor = color; s.numOfUnits = count; s.scale = scale; s.startUnit = 1; s.rotationSpeed = 0.4f;
	}

	static void Triangle(int color, float radius, int countPerSide) {
		SpawnTriangle s = With<SpawnTriangle>(Spawner("Triangle"));
		s.spawnOnAwake = true; s.objectToSpawn = circlerPrefab; s.circleName = "Triangle";
		s.currentColor = color; s.radius = radius; s.countPerSide = countPerSide; s.pulseTime = 1f; s.rotationSpeed = 0.3f;
	}
}
