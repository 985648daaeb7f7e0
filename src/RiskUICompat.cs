using BepInEx.Bootstrap;
using RoR2.UI;
using TMPro;
namespace ReincarnationDisplay
{
	/// <summary>
	/// RiskUI restyles the HUD; nothing of it is called, it is only looked up in the plugin table.
	/// </summary>
	internal static class RiskUICompat
	{
		public const string GUID = "bubbet.riskui";

		public static bool Enabled => Chainloader.PluginInfos.ContainsKey(GUID);

		public static bool IsRiskUIHud(HUD hud)
		{
			return Enabled && hud;
		}

		/// <summary>
		/// The label takes the font of the HUD's own text, so it matches RiskUI's restyle.
		/// </summary>
		public static void ApplyFont(HUD hud, TMP_Text label)
		{
			foreach (TextMeshProUGUI text in hud.GetComponentsInChildren<TextMeshProUGUI>(true))
			{
				if (text != label)
				{
					label.font = text.font;
					return;
				}
			}
		}
	}
}
