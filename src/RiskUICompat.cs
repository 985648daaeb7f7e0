using BepInEx.Bootstrap;
using RoR2.UI;
using TMPro;
using UnityEngine;
namespace ReincarnationDisplay
{
	/// <summary>
	/// RiskUI restyles the HUD; nothing of it is called, it is only looked up in the plugin table.
	/// </summary>
	internal static class RiskUICompat
	{
		public const string GUID = "bubbet.riskui";

		public static bool Enabled => Chainloader.PluginInfos.ContainsKey("bubbet.riskui");

		public static bool IsRiskUIHud(HUD hud)
		{
			return Enabled && (bool)(Object)hud;
		}

		/// <summary>
		/// The label takes the font of the HUD's own text, so it matches RiskUI's restyle.
		/// </summary>
		public static void ApplyFont(HUD hud, TMP_Text label)
		{
			foreach (TextMeshProUGUI text in ((Component)hud).GetComponentsInChildren<TextMeshProUGUI>(true))
			{
				if ((Object)text != (Object)label)
				{
					label.font = text.font;
					return;
				}
			}
		}
	}
}
