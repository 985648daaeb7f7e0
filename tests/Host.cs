/*
 * Builds the world each test runs in: loader and options menu emptied, a config directory per
 * instance, log lines captured into Log, ground with a ledge, a run on Plains with Beach and Lake
 * in the catalog, a player body holding one page, and a HUD with key item icon and context plate,
 * after which the plugins start. Tests then add zones with Zone, advance time with Frames and read
 * the panel through Label, Panel and Alpha. Because this state is static, the assembly runs its
 * tests one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using RiskOfOptions;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ReincarnationDisplay.Tests
{
	/// <summary>
	/// The host's part, the only helper: flat ground with a ledge 5 high over x 30..60, a run on
	/// stage "Plains" (order 1, beside "Beach"), the player's body on the player team holding the
	/// page, a HUD under a 1920x1080 canvas, the plug-ins started through the loader.
	/// </summary>
	internal sealed class Host : IDisposable
	{
		public readonly List<string> Log = new List<string>();

		public readonly Run Run;

		public readonly SceneDef Plains, Beach, Lake;

		public readonly CharacterBody Body;

		public readonly HUD Hud;

		public readonly RectTransform Icon, Holder, Plate;

		/// <summary>
		/// A null config writes no file, so the plugin starts from its defaults; with no plugin
		/// types, RiskOfOptions and the display plugin are started.
		/// </summary>
		public Host(string config = null, params Type[] plugins)
		{
			Engine.Reset();
			Chainloader.PluginInfos.Clear();
			ModSettingsManager.Description = null;
			ModSettingsManager.Icon = null;
			ModSettingsManager.Options.Clear();
			NetworkServer.active = true;
			// A new directory per host, so settings written by one test never reach the next.
			Paths.ConfigPath = Path.Combine(Path.GetTempPath(), "rd-tests", Guid.NewGuid().ToString("N"));
			if (config != null)
			{
				Directory.CreateDirectory(Paths.ConfigPath);
				File.WriteAllText(ConfigPath, config);
			}
			// Hooked before the plugins start so their load-time lines are captured; Dispose
			// unhooks it.
			ManualLogSource.Logged += Log.Add;
			Box("Ground", new Vector3(0f, -0.5f, 0f), new Vector3(400f, 1f, 400f));
			// Centre x 45 and width 30 put the ledge over x 30..60; height 5 from y 0 puts its top
			// at y 5.
			Box("Ledge", new Vector3(45f, 2.5f, 0f), new Vector3(30f, 5f, 400f));
			Run = new GameObject("Run").AddComponent<Run>();
			new GameObject("Stage").AddComponent<RoR2.Stage>();
			Plains = new SceneDef { name = "plains", cachedName = "plains", nameToken = "MAP_PLAINS", stageOrder = 1 };
			// Plains and Beach share stage order 1, and Beach gets no language string below, so it
			// shows its catalog name.
			Beach = new SceneDef { name = "beach", cachedName = "beach", nameToken = "MAP_BEACH", stageOrder = 1 };
			Lake = new SceneDef { name = "lake", cachedName = "lake", nameToken = "MAP_LAKE", stageOrder = 2 };
			SceneCatalog.allSceneDefs = new[] { Plains, Beach, Lake };
			SceneCatalog.mostRecentSceneDef = Plains;
			Run.nextStageScene = Lake;
			Language.strings["MAP_PLAINS"] = "Windy Plains";
			Language.strings["MAP_LAKE"] = "Old Aqueduct";
			Language.strings["ITEM_ROAMINGITEMDISABLE_NAME"] = "Roaming Disabler";

			GameObject player = new GameObject("Player", typeof(HealthComponent), typeof(Inventory), typeof(CharacterBody));
			player.transform.position = new Vector3(100f, 1f, 100f);
			Body = player.GetComponent<CharacterBody>();
			Body.teamIndex = TeamIndex.Player;
			Body.inventory.GiveItem(DLC4Content.Items.PageDie);

			RectTransform canvas = Rect("Canvas", null, Vector2.zero, new Vector2(1920f, 1080f), typeof(Canvas));
			canvas.position = new Vector3(960f, 540f);
			RectTransform hud = Rect("HUD", canvas, Vector2.zero, Vector2.zero, typeof(HUD));
			hud.anchorMin = Vector2.zero;
			hud.anchorMax = new Vector2(1f, 1f);
			// Centred 340 below the HUD centre; 48 high, so its top is 24 above its centre.
			Icon = Rect("KeyItemIcon", hud, new Vector2(0f, -340f), new Vector2(48f, 48f), typeof(Image), typeof(KeyItemIcon));
			// Centred 32 above the icon with height 12, the holder's top, the page selector's, is
			// at 38.
			Holder = Rect("ExtraDisplay", Icon, new Vector2(0f, 32f), new Vector2(40f, 12f));
			Rect("Selector", Holder, Vector2.zero, new Vector2(40f, 12f), typeof(Image));
			Plate = Rect("ContextPlate", hud, new Vector2(0f, -200f), new Vector2(300f, 40f), typeof(ContextManager));
			Rect("ContextText", Plate, Vector2.zero, new Vector2(300f, 40f), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>().font = new TMP_FontAsset { name = "HudFont" };
			Hud = hud.GetComponent<HUD>();
			Hud.keyItemIcon = Icon.GetComponent<KeyItemIcon>();
			Hud.keyItemIcon.extraDisplayHolder = Holder;
			Hud.contextManager = Plate.GetComponent<ContextManager>();

			Chainloader.Start(plugins.Length > 0 ? plugins : new[] { typeof(RiskOfOptionsPlugin), typeof(ReincarnationDisplayPlugin) });
			Hud.targetBodyObject = player;
		}

		public string ConfigPath => Path.Combine(Paths.ConfigPath, "lanrizo.ReincarnationDisplay.cfg");

		public static PluginConfig Settings => ReincarnationDisplayPlugin.Settings;

		public static void Box(string name, Vector3 center, Vector3 size)
		{
			// On the world layer, so rings treat it as ground.
			GameObject box = new GameObject(name) { layer = LayerIndex.world.intVal };
			box.transform.position = center;
			box.AddComponent<BoxCollider>().size = size;
		}

		private static RectTransform Rect(string name, Transform parent, Vector2 position, Vector2 size, params Type[] components)
		{
			// RectTransform is listed first so the object's transform is a RectTransform;
			// SetParent with false keeps the given local size and position.
			RectTransform rect = (RectTransform)new GameObject(name, components.Prepend(typeof(RectTransform)).ToArray()).transform;
			rect.SetParent(parent, false);
			rect.sizeDelta = size;
			rect.anchoredPosition = position;
			return rect;
		}

		/// <summary>
		/// A zone of the given shape (radius, or half the box's side) that leads to Lake.
		/// </summary>
		public CursedBookSacrificeZone Zone<T>(Vector3 position, float size = 10f) where T : MonoBehaviour, IZone
		{
			GameObject gameObject = new GameObject(typeof(T).Name);
			gameObject.transform.position = position;
			T shape = gameObject.AddComponent<T>();
			// Tubes and spheres take size as radius; any other shape, such as BoxZone, is scaled
			// to 2 × size so its half side is size, e.g. 3 gives scale 6 and half extents 3.
			if (shape is VerticalTubeZone tube)
			{
				tube.radius = size;
			}
			else if (shape is SphereZone sphere)
			{
				sphere.radius = size;
			}
			else
			{
				gameObject.transform.localScale = Vector3.one * (2f * size);
			}
			CursedBookSacrificeZone zone = gameObject.AddComponent<CursedBookSacrificeZone>();
			zone.zone = shape;
			// Explicit scene Lake makes the default outcome read "Destination: Old Aqueduct".
			zone.useExplicitSceneInstead = true;
			zone.explicitScene = Lake;
			return zone;
		}

		public void Frames(float seconds = 1f / 60f, float step = 1f / 60f)
		{
			// Runs whole steps; the 1e-4 slack keeps float sums such as 2/60 from adding a third
			// frame, and zero seconds runs none.
			for (float t = 0f; t < seconds - 1e-4f; t += step)
			{
				Engine.RunFrame(step);
			}
		}

		/// <summary>
		/// Returns the scanned zones and, through inside, ZoneScanner.Scan's index of the first
		/// zone holding the body, or -1.
		/// </summary>
		public List<ZoneInfo> Scan(out int inside)
		{
			List<ZoneInfo> zones = new List<ZoneInfo>();
			inside = ZoneScanner.Scan(Body, zones);
			return zones;
		}

		/// <summary>
		/// Null until the panel exists; inactive children are searched too.
		/// </summary>
		public TMP_Text Label => Icon.GetComponentsInChildren<HGTextMeshProUGUI>(true).FirstOrDefault();

		public RectTransform Panel => (RectTransform)Label.transform.parent;

		public float Alpha => Panel.GetComponent<CanvasGroup>().alpha;

		public LineRenderer[] Lines => UnityEngine.Object.FindObjectsOfType<LineRenderer>();

		public void Dispose()
		{
			ManualLogSource.Logged -= Log.Add;
			Engine.Reset();
		}
	}
}
