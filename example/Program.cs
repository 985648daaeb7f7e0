// The host's part: plays the game and the loader around the plug-in. It writes the plug-in's config
// file, loads RiskOfOptions and the plug-in through the loader stand-in, builds one stage with three
// sacrifice zones and a HUD, and walks the player through it, printing what the plug-in shows.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using ReincarnationDisplay;
using RiskOfOptions;
using RiskOfOptions.Options;
using RoR2;
using RoR2.EntityLogic;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

// Builds everything in a set order before any frame runs: the config file before the loader, then
// the catalog, run, stage, zones and player, then the HUD tied to that player. The invariant
// culture comes first so every printed number uses a dot whatever the machine's locale. Run
// advances the engine at 60 frames a second and prints the panel only when its text changes. The
// walk then moves the player, disables the page and presses F8, printing after each step.
CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

// 1. The user turns DebugLogging on in the config file; the loader starts the plug-ins.
Paths.ConfigPath = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
Directory.CreateDirectory(Paths.ConfigPath);
// Written before Chainloader.Start, which starts the plug-ins, so the setting is already on disk
// when they start.
File.WriteAllText(Path.Combine(Paths.ConfigPath, "lanrizo.ReincarnationDisplay.cfg"), "[Debug]\nDebugLogging = true\n");
Chainloader.Start(typeof(ReincarnationDisplayPlugin), typeof(RiskOfOptionsPlugin));
Console.WriteLine($"Options menu: \"{ModSettingsManager.Description}\"");
Console.WriteLine($"  icon {ModSettingsManager.Icon.texture.width}x{ModSettingsManager.Icon.texture.height}");
foreach (BaseOption option in ModSettingsManager.Options)
{
	Console.WriteLine(option is StepSliderOption slider
		? $"  slider   {option.Entry.Key}: {slider.Config.min} to {slider.Config.max} by {slider.Config.increment}, \"{slider.Config.FormatString}\""
		: $"  checkbox {option.Entry.Key}");
}

// 2. The stage: ground with a ledge 3 high from x = 30, a run on stage one, and three zones.
NetworkServer.active = true;
// Two boxes: a floor 200 wide with its top at y = 0 (centre −0.5, height 1), and a block 30 wide
// centred at x = 45, so it spans x = 30 to 60 with its top at y = 3.
foreach ((Vector3 center, Vector3 size) in new[] { (new Vector3(0f, -0.5f, 0f), new Vector3(200f, 1f, 200f)), (new Vector3(45f, 1.5f, 0f), new Vector3(30f, 3f, 200f)) })
{
	GameObject ground = new GameObject("Ground") { layer = LayerIndex.world.intVal };
	ground.transform.position = center;
	ground.AddComponent<BoxCollider>().size = size;
}
SceneDef meadow = new SceneDef { name = "meadow", cachedName = "meadow", nameToken = "MAP_MEADOW", stageOrder = 1 };
SceneDef dunes = new SceneDef { name = "dunes", cachedName = "dunes", nameToken = "MAP_DUNES", stageOrder = 1 };
SceneDef summit = new SceneDef { name = "summit", cachedName = "summit", nameToken = "MAP_SUMMIT", stageOrder = 3 };
SceneCatalog.allSceneDefs = new[] { meadow, dunes, summit };
SceneCatalog.mostRecentSceneDef = meadow;
Language.strings["MAP_DUNES"] = "Sunken Dunes";
Language.strings["MAP_SUMMIT"] = "Frozen Summit";
Language.strings["ITEM_ROAMINGITEMDISABLE_NAME"] = "Wandering Curse";
// One stage cleared: loopClearCount is 1 / 5 = 0 and stageClearCountInCurrentLoop is 1 % 5 = 1.
new GameObject("Run").AddComponent<Run>().stageClearCount = 1;
new GameObject("Stage").AddComponent<RoR2.Stage>();

CursedBookSacrificeZone AddZone<T>(string name, Vector3 position, Vector3 scale) where T : MonoBehaviour, IZone
{
	GameObject zoneObject = new GameObject(name);
	zoneObject.transform.position = position;
	zoneObject.transform.localScale = scale;
	T shape = zoneObject.AddComponent<T>();
	CursedBookSacrificeZone zone = zoneObject.AddComponent<CursedBookSacrificeZone>();
	zone.zone = shape;
	return zone;
}

// A tube of radius 6 around the origin: only the horizontal distance is checked, so any height
// counts.
CursedBookSacrificeZone altar = AddZone<VerticalTubeZone>("AltarZone", Vector3.zero, Vector3.one);
((VerticalTubeZone)altar.zone).radius = 6f;
altar.useExplicitSceneInstead = true;
altar.explicitScene = summit;

GameObject prefab = new GameObject("SacrificeZoneStageStart");
prefab.SetActive(false);
new GameObject("Spawner").AddComponent<DLC4SacrificeZoneSpawner>().reincarnateCard = new SpawnCard { prefab = prefab };
// Its name is the card prefab's name plus (Clone), the name Unity gives an instance of that
// prefab.
CursedBookSacrificeZone reroll = AddZone<SphereZone>("SacrificeZoneStageStart(Clone)", new Vector3(-20f, 0f, 0f), Vector3.one);
((SphereZone)reroll.zone).radius = 5f;
reroll.useRerollSceneInstead = true;
Timer timer = reroll.gameObject.AddComponent<Timer>();
// The walk runs 30 + 30 + 30 + 12 + 1 = 103 frames, about 1.7 s, so this 30-second window is still
// counting down when the player reaches the zone.
timer.duration = 30f;
timer.timerRunning = true;

// Scale 16 × 8 × 16 about x = 30 gives x from 22 to 38, y from −4 to 4 and z from −8 to 8,
// straddling the ledge's edge.
CursedBookSacrificeZone cliff = AddZone<BoxZone>("CliffZone", new Vector3(30f, 0f, 0f), new Vector3(16f, 8f, 16f));
cliff.sceneCollection = new SceneCollection { name = "CliffCollection", sceneEntries = new[] { new SceneCollection.SceneEntry { sceneDef = dunes } } };
cliff.doNotIncrementStageNumber = true;

// The constructor adds the components, so CharacterBody's Awake puts the body in instancesList
// before its team is set; health starts at 100, so the body counts as alive.
GameObject player = new GameObject("Player", typeof(HealthComponent), typeof(Inventory), typeof(CharacterBody));
player.GetComponent<CharacterBody>().teamIndex = TeamIndex.Player;
Inventory inventory = player.GetComponent<Inventory>();
inventory.GiveItem(DLC4Content.Items.PageDie);

// 3. The HUD under a 1920x1080 canvas, the key item icon near its bottom centre.
RectTransform AddRect(string name, Transform parent, Vector2 position, Vector2 size, params Type[] components)
{
	RectTransform rect = (RectTransform)new GameObject(name, components.Prepend(typeof(RectTransform)).ToArray()).transform;
	rect.SetParent(parent, false);
	rect.anchoredPosition = position;
	rect.sizeDelta = size;
	return rect;
}

// With no RectTransform parent, the canvas rect is just its sizeDelta around the centre pivot,
// starting at (−960, −540); moving the canvas to (960, 540) puts that corner at the world origin.
RectTransform canvas = AddRect("Canvas", null, Vector2.zero, new Vector2(1920f, 1080f), typeof(Canvas));
canvas.position = new Vector3(960f, 540f, 0f);
HUD hud = AddRect("HUD", canvas, Vector2.zero, new Vector2(1920f, 1080f), typeof(HUD)).GetComponent<HUD>();
// The HUD's pivot sits at world (960, 540), so (0, −400) puts the icon's centre at (960, 140), and
// the holder 34 above it lands at (960, 174).
RectTransform icon = AddRect("KeyItemIcon", hud.transform, new Vector2(0f, -400f), new Vector2(48f, 48f), typeof(Image), typeof(KeyItemIcon));
RectTransform holder = AddRect("ExtraDisplayHolder", icon, new Vector2(0f, 34f), new Vector2(40f, 10f));
AddRect("PageSelector", holder, Vector2.zero, new Vector2(40f, 10f), typeof(Image));
hud.keyItemIcon = icon.GetComponent<KeyItemIcon>();
hud.keyItemIcon.extraDisplayHolder = holder;
hud.contextManager = AddRect("ContextManager", hud.transform, new Vector2(0f, -300f), new Vector2(300f, 40f), typeof(ContextManager)).GetComponent<ContextManager>();
hud.targetBodyObject = player;

// 4. The walk.
string shownText = null;
bool placementShown = false;

void Run(float seconds)
{
	for (int frame = 0; frame < Mathf.RoundToInt(seconds * 60f); frame++)
	{
		Engine.RunFrame(1f / 60f);
		// With includeInactive set, the label is found even while its object is inactive; the
		// first TMP_Text under the icon is taken.
		TMP_Text label = icon.GetComponentsInChildren<TMP_Text>(true).FirstOrDefault();
		CanvasGroup panel = label ? label.GetComponentInParent<CanvasGroup>() : null;
		string text = panel && panel.alpha > 0f ? label.text : "(hidden)";
		if (text != shownText)
		{
			shownText = text;
			Console.WriteLine($"t={Time.time:0.00}s panel: {text.Replace("\n", " | ")}");
		}
		if (!placementShown && panel && panel.alpha >= 1f)
		{
			placementShown = true;
			Console.WriteLine($"t={Time.time:0.00}s panel alpha {panel.alpha}, anchored at {((RectTransform)panel.transform).anchoredPosition} above the icon");
		}
	}
}

void PrintRings()
{
	foreach (var ring in UnityEngine.Object.FindObjectsOfType<LineRenderer>().GroupBy(line => line.transform.parent))
	{
		Console.WriteLine($"  ring: {ring.Count()} piece(s)");
		foreach (LineRenderer line in ring)
		{
			Vector3[] points = Enumerable.Range(0, line.positionCount).Select(line.GetPosition).ToArray();
			Console.WriteLine($"    {(line.loop ? "closed" : "open")}, {points.Length} points from {points.First()} to {points.Last()}, width {line.widthMultiplier}");
		}
	}
}

Console.WriteLine("-- outside every zone");
// This spot is 40 from the altar's axis (radius 6) and about 44.7 from the sphere's centre (radius
// 5), and z = −40 is outside the box's −8 to 8.
player.transform.position = new Vector3(0f, 1f, -40f);
Run(0.5f);
PrintRings();
Console.WriteLine("-- into the altar zone");
// A horizontal distance of 2 is within the altar's radius of 6; x = 0 is outside the box's 22 to
// 38.
player.transform.position = new Vector3(0f, 1f, 2f);
Run(0.5f);
PrintRings();
Console.WriteLine("-- into the stage-start zone while its window runs down");
// This spot is 1 from the sphere's centre, within its radius of 5, and 20 from the altar's axis.
player.transform.position = new Vector3(-20f, 1f, 0f);
Run(0.5f);
Console.WriteLine("-- the page disabled by the disabling item");
inventory.GiveItem(DLC4Content.Items.RoamingItemDisable);
// The total count stays 1 while the effective count becomes 1 − 1 = 0.
inventory.SetDisabledCount(DLC4Content.Items.PageDie, 1);
Run(0.2f);
Console.WriteLine("-- F8");
// The key is down for the next frame only; RunFrame clears it at the end of that frame.
Input.Press(KeyCode.F8);
Run(1f / 60f);
