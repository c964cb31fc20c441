// The main scene, which the Unity editor would have saved: the objects the game finds by name, the managers,
// the UI root with its panels and HUD, the room and the character. Built in code, inactive, with the
// inspector fields set, then switched on (Awake, OnEnable) in the editor's order: GameState first.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public static class Scene
{
	/// <summary>
	/// Objects made in the current Build, in creation order, kept for the final activation loop;
	/// each Build replaces the list.
	/// </summary>
	static List<GameObject> _made;

	/// <summary>The two scenes the game loads: "Boot" (this one again) and "Reboot".</summary>
	public static void Register()
	{
		// Loading Boot calls Build again and rebuilds the whole scene; Reboot holds only one
		// object with a Reboot component.
		Engine.RegisterScene("Boot", Build);
		Engine.RegisterScene("Reboot", () => new GameObject("Reboot").AddComponent<Reboot>());
	}

	public static void Build()
	{
		_made = new List<GameObject>();
		Make("GameState", null, typeof(GameState));
		Make("Device", null, typeof(Device));
		Make("CDN", null, typeof(ConfigParser), typeof(VersionParser), typeof(DownloadManager), typeof(BundleManager));

		GameObject camera = Make("Main Camera", null, typeof(Camera), typeof(CameraController), typeof(AudioListener));
		// The MainCamera tag is what Camera.main looks for.
		camera.tag = "MainCamera";
		camera.transform.localPosition = new Vector3(0, 0, -10);
		Make("Audio (Music)", null, typeof(AudioSource));
		Make("Audio (SFX)", null, typeof(AudioSource));

		// The room and the character
		GameObject world = Make("World", null);
		// RoomManager takes this object as HelloKitty and ClothingManager takes its Paperdoll,
		// which is null if Character.view has no Paperdoll.
		GameObject character = View("Character", world.transform);
		GameObject room = Make("Room", world.transform, typeof(RoomManager));
		RoomManager rooms = room.GetComponent<RoomManager>();
		rooms.Wallpaper = Renderer("Wallpaper", room);
		rooms.WallpaperLeft = Renderer("WallpaperLeft", room);
		rooms.WallpaperRight = Renderer("WallpaperRight", room);
		rooms.Floor = Renderer("Floor", room);
		rooms.Ceiling = Renderer("Ceiling", room);
		rooms.HelloKitty = character;
		// The photo stage also has a Socket1 and Socket2, so Find needs a path such as
		// Room/Socket1 to tell them apart.
		rooms.CharacterSockets = new[] { Make("Socket1", room.transform), Make("Socket2", room.transform), Make("Socket3", room.transform) };
		rooms.PhysLeftWall = Make("PhysLeftWall", room.transform);
		rooms.PhysRightWall = Make("PhysRightWall", room.transform);
		rooms.PhysFloor = Make("PhysFloor", room.transform);
		rooms.LocationsContainer = Make("Locations", room.transform);
		rooms.PropsContainer = Make("Props", room.transform);

		// The photo stage, with a character of its own
		GameObject stage = Make("PhotoStage", world.transform, typeof(PhotoManager));
		PhotoManager photos = stage.GetComponent<PhotoManager>();
		photos.Wallpaper = Renderer("Wallpaper", stage);
		photos.CharacterSocket1 = Make("Socket1", stage.transform);
		photos.CharacterSocket2 = Make("Socket2", stage.transform);
		photos.PropsContainer = Make("Props", stage.transform);
		// A separate copy of Character.view for the stage; it must carry a ClothingAssistant.
		photos.Kitty = View("Character", stage.transform).GetComponent<ClothingAssistant>();

		// These share one object, so a manager whose Awake destroys its gameObject as a duplicate,
		// as UnityAdsHelper does when another instance exists, takes every manager here with it.
		GameObject managers = Make("Managers", null, typeof(GameSettings), typeof(ClothingManager), typeof(InventoryManager),
			typeof(EnergyManager), typeof(ActivityManager), typeof(QuestManager), typeof(MTXManager), typeof(UnityAdsHelper),
			typeof(SoundManager), typeof(ActionButtonController), typeof(ActivityButtonController), typeof(KibbleManager),
			typeof(DialogueManager), typeof(InputManager), typeof(EventCollector), typeof(FlurryListener),
			typeof(StoreKitListener), typeof(NewsOfTheDayManager), typeof(ObjectPool));
		managers.GetComponent<ClothingManager>().HelloKitty = character.GetComponent<Paperdoll>();
		SoundManager sounds = managers.GetComponent<SoundManager>();
		// One single-clip list per Sfx value below MAX, at the index equal to the value, loaded
		// from Sfx/ plus the enum name; music clips follow the same scheme.
		sounds.UISounds = Enumerable.Range(0, (int)SoundManager.Sfx.MAX)
			.Select(i => new AudioClipList { ClipList = new[] { Resources.Load<AudioClip>("Sfx/" + (SoundManager.Sfx)i) } }).ToArray();
		sounds.MusicClips = Enumerable.Range(0, (int)SoundManager.Music.MAX).Select(i => Resources.Load<AudioClip>("Music/" + (SoundManager.Music)i)).ToArray();
		managers.GetComponent<KibbleManager>().supportedTypes = new[] { "Inv_Energy", "Inv_GrindCurrency", "Inv_PremiumCurrency",
			"Inv_SocialCurrency", "maxEnergy", "progress", "Att_Cooking", "Att_Sports", "Att_Crafts", "Att_Stylist" }
			.Select(t => new KibbleManager.KibbleDef { type = t, kibbleSprite = Resources.Load<Sprite>("Kibble/" + t) }).ToArray();
		ObjectPool pool = managers.GetComponent<ObjectPool>();
		// All .view files in the Pool folder, sorted by path so that each prefab keeps the same
		// index every run, loaded by name without extension.
		pool.objectPrefabs = Directory.GetFiles(Path.Combine(Resources.Folder, "Pool"), "*.view").OrderBy(f => f)
			.Select(f => Resources.Load<GameObject>("Pool/" + Path.GetFileNameWithoutExtension(f))).ToArray();
		pool.amountToBuffer = new int[0];
		pool.DoNotParent = new GameObject[0];

		// The UI root: the UI camera, the tips label, the root panels and the HUD
		GameObject ui = Make("UI Root", null, typeof(UIPanel), typeof(UIController));
		Make("UI Camera", ui.transform, typeof(Camera), typeof(UICamera));
		Make("Tips", ui.transform, typeof(UILabel));
		UIController controller = ui.GetComponent<UIController>();
		controller.RootPanelHUD = Panel("HUD", ui);
		controller.RootPanelLoading = Panel("Loading", ui);
		controller.RootPanelCity = Panel("City", ui);
		controller.RootPanelWorld = Panel("World", ui);
		controller.RootPanelPopup = Panel("Popup", ui);
		controller.RootPanelIntro = Panel("Intro", ui);
		controller.HUDScreen = View("HUD", controller.RootPanelHUD.transform);

		// A parent is switched on before its children, which stay inactive until their own turn in
		// the loop.
		foreach (GameObject go in _made)
		{
			go.SetActive(true);
		}
	}

	static GameObject Make(string name, Transform parent, params Type[] components)
	{
		GameObject go = new GameObject(name);
		// Inactive before any component is added, so in Unity no Awake runs until Build switches
		// it on.
		go.SetActive(false);
		if (parent != null)
		{
			// Passing false keeps the local position at zero under the parent.
			go.transform.SetParent(parent, false);
		}
		foreach (Type t in components)
		{
			go.AddComponent(t);
		}
		_made.Add(go);
		return go;
	}

	static MeshRenderer Renderer(string name, GameObject parent)
	{
		return Make(name, parent.transform, typeof(MeshRenderer)).GetComponent<MeshRenderer>();
	}

	static UIPanel Panel(string name, GameObject parent)
	{
		return Make(name, parent.transform, typeof(UIPanel)).GetComponent<UIPanel>();
	}

	/// <summary>A part of the scene kept as a view beside this file (example/*.view), placed under parent.</summary>
	static GameObject View(string name, Transform parent)
	{
		// Read on every call, so the room's and the stage's characters each parse Character.view
		// separately.
		string file = Path.Combine(Engine.ProjectRoot, "example", name + ".view");
		GameObject template = UnityEngine.View.Build(name, File.ReadAllText(file));
		GameObject go = (GameObject)UnityEngine.Object.Instantiate(template, parent);
		// Unity's Instantiate adds a (Clone) suffix to the name; restoring it keeps paths like
		// World/Character working in Find.
		go.name = name;
		return go;
	}
}
