// The start: Unity's part and no more. It creates the Launch object of the first scene, registers
// what the "Title" scene holds (GameMain with the components it takes from its own GameObject,
// SPManager with the lobby's screens, InAppPurchaser), giving every serialized reference a blank
// placeholder in place of the scene's art, and runs the frame loop, printing the log.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;

public static class Host
{
	// The scene names of the screens that SPManager opens, where they differ from the class name.
	static readonly Dictionary<Type, string> s_SceneNames = new Dictionary<Type, string>
	{
		{ typeof(SceneMain), "Main" }, { typeof(SceneMatchingWait), "MatchingWait" },
		{ typeof(SceneRanking), "SceneRank" },
	};

	const int Robots = 6;
	static readonly string[] s_Sounds =
	{
		"bgm_1", "bgm_2", "bgm_3", "bgm_4", "snd_barricadecrash", "snd_bot_unlock", "snd_buy_result_1", "snd_buy_result_2", "snd_buy_result_3",
		"snd_buy_result_gold", "snd_drone_grenade_bomb", "snd_drone_laser_shot", "snd_drone_scourge_bomb", "snd_drone_vulcan_shot",
		"snd_enable_result", "snd_gamestart", "snd_get_medal", "snd_gold_count_up", "snd_item_spawn_generator", "snd_lastmanstanding_zonemove",
		"snd_lobby_take_gold", "snd_mega_shotlaser", "snd_robot_explosion_2", "snd_roulette_rotate", "snd_roulette_rotate_short",
		"snd_skill_drone", "snd_stage_coin_1", "snd_stage_coin_3", "snd_stage_exit", "snd_stage_map", "snd_survival_gold_drop",
	};
	static Dictionary<Type, Component> s_Scene = new Dictionary<Type, Component>();
	static readonly HashSet<GameObject> s_Assets = new HashSet<GameObject>();
	static List<GameObject> s_Inactive = new List<GameObject>();
	static Transform s_Root;

	// Registers the scenes and creates the first scene's Launch object.
	public static void Start(string address = null, ushort port = 0)
	{
		s_Scene.Clear();
		s_Assets.Clear();
		Loop.RegisterScene("Title", () => BuildTitle(address, port));
		Loop.RegisterScene("Gameplay", BuildGameplay);
		new GameObject("Launch").AddComponent<Launch>();
	}

	// The Title scene: GameMain with the components it takes from its own GameObject, the sound, the
	// purchaser, and SPManager with every screen of the game, all under the root that GameMain keeps.
	static void BuildTitle(string address, ushort port)
	{
		Build("Title", new[] { typeof(GameMain), typeof(Gamelib.Facebook), typeof(AdsMediation), typeof(Gamelib.FacebookAudienceNetwork),
			typeof(Gamelib.UnityAds), typeof(Gamelib.AdMob), typeof(WWWImage) }, typeof(SPManager), typeof(SoundManager), typeof(InAppPurchaser), typeof(DisplayNotice), typeof(UnityEngine.EventSystems.EventSystem));
		// The lobby's robot slots show robots 10 to 15.
		SceneMain lobby = (SceneMain)s_Scene[typeof(SceneMain)];
		for (int i = 0; i < Robots; i++) lobby.m_UIRobotSlot[i].m_RobotId = 10 + i;
		// The roulette's wheels have eight sectors each.
		SceneRoulette wheel = (SceneRoulette)s_Scene[typeof(SceneRoulette)];
		wheel.m_Select = Enumerable.Range(0, 8).Select(i => Child("m_Select" + i, wheel)).ToArray();
		wheel.m_InappSelect = Enumerable.Range(0, 8).Select(i => Child("m_InappSelect" + i, wheel)).ToArray();
		// The slots that the notices and the match's ranking list create.
		((GameMain)s_Scene[typeof(GameMain)]).m_DisplayNotice.m_SlotPrefab = Prefab(typeof(NoticeSlot), typeof(FadeCanvas));
		SceneIngame ingame = (SceneIngame)s_Scene[typeof(SceneIngame)];
		ingame.m_RankingSlotPrefab = Prefab(typeof(UIRankingSlot));
		ingame.m_MyRankingSlotPrefab = Prefab(typeof(UIMyRankingSlot));
		// The upgrade lists' slots stand for the skill table's attack and defence skills.
		ingame.m_AtkUpgradeList = UpgradeSlots(ingame, _PARTTYPE.ATK);
		ingame.m_DefUpgradeList = UpgradeSlots(ingame, _PARTTYPE.DEF);
		GameMain game = (GameMain)s_Scene[typeof(GameMain)];
		// The minimap is drawn on the match's screen.
		game.m_Minimap.transform.SetParent(ingame.transform, false);
		// The match's buttons as its screen lays them out, 120 pixels square, seen by a UI camera whose units are the screen's pixels.
		Camera ui = Child("m_UICamera", ingame).AddComponent<Camera>();
		ui.orthographic = true;
		ui.orthographicSize = Screen.height / 2f;
		ui.transform.position = new Vector3(Screen.width / 2f, Screen.height / 2f, -10f);
		var buttons = new[] { (ButtonType.Skill, 1180, 100), (ButtonType.Exit, 60, 660), (ButtonType.Minimap, 1180, 620), (ButtonType.Ranking, 60, 480), (ButtonType.Upgrade, 60, 360) };
		game.m_Buttons = buttons.Select(b =>
		{
			MouseOverCheck button = Child("m_Button" + b.Item1, ingame).AddComponent<MouseOverCheck>();
			button.m_Type = b.Item1;
			button.m_Camera = ui;
			button.transform.position = new Vector3(b.Item2, b.Item3, 0f);
			((RectTransform)button.transform).sizeDelta = new Vector2(120f, 120f);
			Fill(button);
			return button;
		}).ToArray();
		if (address != null) game.m_Address = address;
		if (port != 0) game.m_Port = port;
		// The sound clips the game plays by name: blank sources under SoundManager.
		SoundManager sound = (SoundManager)s_Scene[typeof(SoundManager)];
		foreach (string clip in s_Sounds) new GameObject(clip, typeof(AudioSource)).transform.SetParent(sound.transform, false);
		Activate();
	}

	// The Gameplay scene: the match's managers, and the robots' prefabs that the lobby shows too.
	static void BuildGameplay()
	{
		Build("Gameplay", new[] { typeof(GamePlay) }, typeof(PlayManager), typeof(SinglePlay), typeof(EffectManager), typeof(CameraEffect));
		PlayManager play = (PlayManager)s_Scene[typeof(PlayManager)];
		play.m_NewPlayerPrefab = Enumerable.Range(0, Robots).Select(i => Robot()).ToArray();
		// The range in which the map's pick-ups are streamed in around the robot, and the most it holds at once.
		play.m_ScopeItemDistance = 30;
		play.m_ScopeItemDistanceMin = 20;
		play.m_ScopeItemDistanceMax = 40;
		play.m_ScopeItemMax = 50;
		play.m_JacoPrefab = Prefab(typeof(Jaco), typeof(Target), typeof(Animator), typeof(DistanceFade), typeof(UnityEngine.AI.NavMeshAgent));
		play.m_DronePrefab = Prefab(typeof(Drone), typeof(DistanceFade));
		play.m_ExplosionItemPrefab = Prefab(typeof(ExplosionItem), typeof(Target), typeof(DistanceFade));
		play.m_PrefabSpawnItem = Enumerable.Range(0, 12).Select(i => Prefab(typeof(SpawnItem), typeof(Animation))).ToArray();
		// The bullets by weapon type, as PlayManager creates them.
		play.m_BulletPrefab = new[] { typeof(Vulcan), typeof(Missile), typeof(Flame), typeof(Cannon), typeof(Shotgun), typeof(Missile), typeof(MegabotLaser), typeof(Vulcan) }
			.Select(t => Prefab(t, typeof(MeshRenderer))).ToArray();
		play.m_DroneBulletPrefab = new[] { Prefab(typeof(Vulcan), typeof(MeshRenderer)), Prefab(typeof(Cannon)) };
		play.m_MegabotBulletPrefab = Prefab(typeof(MegabotLaser));
		play.m_DecalPrefab = Enumerable.Range(0, 4).Select(i => Prefab(typeof(Decal))).ToArray();
		play.m_DamagePrefab = Prefab(typeof(DisplayDamage));
		play.m_RecoveryPrefab = Prefab(typeof(DisplayRecovery));
		((GamePlay)s_Scene[typeof(GamePlay)]).m_InGameCamera.AddComponent<Camera>().tag = "MainCamera";
		// The map's floor, in place of its art: a blank collider on layer Level over the whole map, which spans -mapsize to mapsize.
		float size = TableManager.Instance.GetConst("mapsize").value * 2f;
		GameObject floor = new GameObject("Level") { layer = LayerMask.NameToLayer("Level") };
		floor.transform.SetParent(s_Root, false);
		BoxCollider ground = floor.AddComponent<BoxCollider>();
		ground.center = new Vector3(0f, -0.5f, 0f);
		ground.size = new Vector3(size, 1f, size);
		Activate();
	}

	static UIUpgradeSlot[] UpgradeSlots(SceneIngame ingame, _PARTTYPE type)
	{
		return TableManager.Instance.m_Skill.Values.Where(skill => skill._parttype == type).Select(skill =>
		{
			UIUpgradeSlot slot = Child("m_UpgradeSlot" + skill.skillid, ingame).AddComponent<UIUpgradeSlot>();
			slot.m_SkillId = skill.skillid;
			Fill(slot);
			// Shown while its upgrade plays.
			slot.m_Effect.SetActive(false);
			return slot;
		}).ToArray();
	}

	// A robot's prefab: the components Player takes from its own object, and a shadow that is drawn.
	static GameObject Robot()
	{
		GameObject robot = Prefab(typeof(Player), typeof(Target), typeof(Animator), typeof(DistanceFade), typeof(Blink), typeof(AIControl), typeof(Rigidbody), typeof(UnityEngine.AI.NavMeshAgent));
		robot.GetComponent<Player>().m_ShadowProjection.AddComponent<MeshRenderer>();
		return robot;
	}

	// A prefab: an asset with these components, waiting to be instantiated.
	static GameObject Prefab(params Type[] types)
	{
		GameObject prefab = new GameObject(types[0].Name);
		Loop.MakeAsset(prefab);
		s_Assets.Add(prefab);
		foreach (Type t in types) prefab.AddComponent(t);
		foreach (Type t in types) if (t.Assembly == typeof(GameMain).Assembly) Fill(prefab.GetComponent(t));
		return prefab;
	}

	// Creates a scene's objects: the first GameObject with its components, then one object for each other type.
	static void Build(string scene, Type[] first, params Type[] types)
	{
		s_Scene = s_Scene.Where(p => p.Value).ToDictionary(p => p.Key, p => p.Value);
		s_Inactive.Clear();
		s_Root = new GameObject(scene).transform;
		GameObject main = Create(first[0]).gameObject;
		foreach (Type t in first.Skip(1)) s_Scene[t] = main.AddComponent(t);
		foreach (Type t in types) Create(t);
		if (s_Scene.TryGetValue(typeof(SPManager), out Component manager))
			((SPManager)manager).Scenes = typeof(SPController).Assembly.GetTypes()
				.Where(t => t.IsSubclassOf(typeof(SPController)) && !t.IsAbstract)
				.Select(t => (SPController)Create(t)).ToArray();
		foreach (Component c in s_Scene.Values.ToArray()) if (c.transform.root == s_Root) Fill(c);
	}

	// Wakes the scene's objects once its values are in place, as a loaded scene does.
	static void Activate() { foreach (GameObject go in s_Inactive) go.SetActive(true); }

	// A scene object of a game type: one per type, as the scene holds it; screens start hidden.
	static Component Create(Type type)
	{
		if (s_Scene.TryGetValue(type, out Component c)) return c;
		GameObject go = new GameObject(type.Name);
		go.SetActive(false);
		go.transform.SetParent(s_Root, false);
		c = go.AddComponent(type);
		s_Scene[type] = c;
		if (c is SPController sp) sp.SceneName = s_SceneNames.TryGetValue(type, out string n) ? n : type.Name;
		else s_Inactive.Add(go);
		return c;
	}

	// Gives each empty serialized field a blank placeholder, as a scene's reference to art would be.
	static void Fill(Component owner)
	{
		for (Type t = owner.GetType(); t != null && t.Assembly == typeof(GameMain).Assembly; t = t.BaseType)
		{
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField))) || !IsEmpty(f.GetValue(owner))) continue;
				object value;
				if (f.FieldType == typeof(string)) value = string.Empty;
				else if (f.FieldType.IsArray && Placeholder(f.FieldType.GetElementType(), f.Name, owner, true) is object e)
				{
					// As many entries as the lobby has robots, the longest list the start path indexes.
					Array a = Array.CreateInstance(f.FieldType.GetElementType(), Robots);
					for (int i = 0; i < Robots; i++) a.SetValue(i == 0 ? e : Placeholder(f.FieldType.GetElementType(), f.Name + i, owner, true), i);
					value = a;
				}
				else value = f.FieldType.IsArray ? Array.CreateInstance(f.FieldType.GetElementType(), 0) : Placeholder(f.FieldType, f.Name, owner);
				if (value != null) f.SetValue(owner, value);
			}
		}
	}

	static bool IsEmpty(object v) { return v == null || (v is UnityEngine.Object o && !o) || (v is Array a && a.Length == 0); }

	static readonly HashSet<Type> s_Filling = new HashSet<Type>();

	// An entry of a list of the game's components is an object of its own under the owner, as a slot is.
	static object Placeholder(Type type, string name, Component owner, bool entry = false)
	{
		if (entry && typeof(Component).IsAssignableFrom(type) && type.Assembly == typeof(GameMain).Assembly && !type.IsAbstract && s_Filling.Add(type))
		{
			Component slot = Child(name, owner).AddComponent(type);
			Fill(slot);
			s_Filling.Remove(type);
			return slot;
		}
		if (type == typeof(GameObject))
		{
			// A prefab named after a component of the game (m_HUDPrefab) carries that component.
			Type named = name.EndsWith("Prefab") ? typeof(GameMain).Assembly.GetType(name.Replace("m_", "").Replace("Prefab", "")) : null;
			return named != null && typeof(Component).IsAssignableFrom(named) ? Prefab(named) : Child(name, owner);
		}
		if (type == typeof(Transform) || type == typeof(RectTransform)) return Child(name, owner).transform;
		// A list of materials that its owner switches between (a drone's, a bomb ball's): blank ones.
		if (entry && type == typeof(Material)) return new Material((Shader)null);
		if (!typeof(Component).IsAssignableFrom(type))
			return typeof(UnityEngine.Object).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(type) : null;
		if (type.IsAbstract) return null;
		if (type.Assembly == typeof(GameObject).Assembly) return Child(name, owner).AddComponent(type);
		// A reference to a component of the owner's own object, as a prefab's Target names its Player.
		if (owner.GetComponent(type) is Component own) return own;
		// A sprite number is a part of the display that shows it.
		if (type == typeof(SpriteNumber)) return Digits(Child(name, owner).AddComponent<SpriteNumber>());
		// A prefab can't refer to the scene's objects, and names none of the game's scripts but its own.
		if (s_Assets.Contains(owner.transform.root.gameObject)) return null;
		if (s_Scene.TryGetValue(type, out Component c) && c) return c;
		// The robots join with the match: a scene names none of them.
		if (type == typeof(Player)) return null;
		// A component that a scene object names is an object of that scene, as the scene holds it.
		c = Create(type);
		Fill(c);
		return c;
	}

	// A sprite number's digit images, eight for the longest text it shows ("mm:ss:ms"), and the sprites of 0 to 9 and the colon.
	static SpriteNumber Digits(SpriteNumber number)
	{
		number.m_Digit = Enumerable.Range(0, 8).Select(i => Child("m_Digit" + i, number).AddComponent<UnityEngine.UI.Image>()).ToArray();
		number.m_Number = Enumerable.Range(0, 10).Select(i => new Sprite()).ToArray();
		number.m_Colon = new Sprite();
		return number;
	}

	static GameObject Child(string name, Component owner)
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(owner.transform, false);
		return go;
	}

	// Runs the frame loop in real time (the game's network waits are real) until seconds have passed or done() holds.
	public static void Run(float seconds, Func<bool> done = null)
	{
		Stopwatch clock = Stopwatch.StartNew();
		float start = Time.realtimeSinceStartup;
		while (clock.Elapsed.TotalSeconds < seconds && (done == null || !done()))
		{
			Loop.Frame();
			int wait = (int)((Time.realtimeSinceStartup - start) * 1000 - clock.ElapsedMilliseconds);
			if (wait > 0) Thread.Sleep(wait);
		}
	}

	// host [seconds=20] [address] [port]
	public static void Main(string[] args)
	{
		Start(args.Length > 1 ? args[1] : null, args.Length > 2 ? ushort.Parse(args[2]) : (ushort)0);
		Run(args.Length > 0 ? float.Parse(args[0]) : 20f);
		UnityEngine.Debug.Log("online: " + GameManager.Instance.IsOnline() + ", lobby: " + GameManager.Instance.IsLobby());
	}
}
