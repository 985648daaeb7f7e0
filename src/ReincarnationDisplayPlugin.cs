/*
 * Acts as the BepInEx entry point. Awake sets the shared Log and Settings statics that the rest of
 * the code reads, registers the options menu when that library is loaded, and hooks HUD target
 * changes. Every HUD seen there gets one controller. Update polls the zone dump key.
 */
using BepInEx;
using BepInEx.Logging;
using RoR2.UI;
namespace ReincarnationDisplay
{
	[BepInPlugin(PluginGUID, PluginName, PluginVersion)]
	[BepInDependency(RiskOfOptionsCompat.GUID, BepInDependency.DependencyFlags.SoftDependency)]
	public class ReincarnationDisplayPlugin : BaseUnityPlugin
	{
		public const string PluginGUID = "lanrizo.ReincarnationDisplay";

		public const string PluginName = "ReincarnationDisplay";

		public const string PluginVersion = "1.0.2";

		internal static ManualLogSource Log;

		internal static PluginConfig Settings;

		private void Awake()
		{
			Log = Logger;
			Settings = new PluginConfig(Config);
			if (RiskOfOptionsCompat.Enabled)
			{
				RiskOfOptionsCompat.Register(Settings);
			}
			// The event fires on every target change, so the GetComponent check in the handler
			// keeps each HUD to one controller.
			HUD.onHudTargetChangedGlobal += OnHudTargetChanged;
		}

		private void OnDestroy()
		{
			HUD.onHudTargetChangedGlobal -= OnHudTargetChanged;
		}

		private void Update()
		{
			if (Settings.DebugLogging.Value && Settings.DumpZonesKey.Value.IsDown())
			{
				ZoneDebugDump.DumpAll();
			}
		}

		private static void OnHudTargetChanged(HUD hud)
		{
			if (hud && !hud.GetComponent<ReincarnationDisplayController>())
			{
				hud.gameObject.AddComponent<ReincarnationDisplayController>();
			}
		}
	}
}
