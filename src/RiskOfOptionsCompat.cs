/*
 * Optionally adds this plugin's settings to the Risk of Options menu. Enabled checks whether the
 * chainloader has that plugin's GUID, and the plugin calls Register only when it does. Register
 * sets a description and an icon, then adds a checkbox or step slider for each setting. LoadIcon
 * reads the embedded icon and gives null on any failure.
 */
using System.IO;
using System.Runtime.CompilerServices;
using BepInEx.Bootstrap;
using RiskOfOptions;
using RiskOfOptions.OptionConfigs;
using RiskOfOptions.Options;
using UnityEngine;
namespace ReincarnationDisplay
{
	internal static class RiskOfOptionsCompat
	{
		public const string GUID = "com.rune580.riskofoptions";

		private const string IconResource = "ReincarnationDisplay.icon.png";

		public static bool Enabled => Chainloader.PluginInfos.ContainsKey(GUID);

		/// <summary>
		/// NoInlining keeps every reference to the options library inside this method, so those
		/// types are resolved only if the method actually runs.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
		public static void Register(PluginConfig settings)
		{
			ModSettingsManager.SetModDescription("Shows the Reincarnation page's sacrifice zones, where a sacrifice will send you, and the stage-start window.");
			// A missing or undecodable icon yields null, and the menu then keeps its default icon.
			Sprite modIcon = LoadIcon();
			if (modIcon)
			{
				ModSettingsManager.SetModIcon(modIcon);
			}
			ModSettingsManager.AddOption(new CheckBoxOption(settings.ShowPanel));
			ModSettingsManager.AddOption(new CheckBoxOption(settings.ShowZoneIndicator));
			ModSettingsManager.AddOption(new StepSliderOption(settings.PanelOffsetY, new StepSliderConfig
			{
				min = -50f,
				max = 200f,
				increment = 1f,
				FormatString = "{0:0}px"
			}));
			// A range of 0.5 to 2 in 0.05 steps gives 31 selectable scales.
			ModSettingsManager.AddOption(new StepSliderOption(settings.PanelScale, new StepSliderConfig
			{
				min = 0.5f,
				max = 2f,
				increment = 0.05f,
				FormatString = "{0:0.00}x"
			}));
			ModSettingsManager.AddOption(new CheckBoxOption(settings.ShowWorldRings));
			// A range of 25 to 1000 in 25 m steps gives 40 positions.
			ModSettingsManager.AddOption(new StepSliderOption(settings.RingMaxDistance, new StepSliderConfig
			{
				min = 25f,
				max = 1000f,
				increment = 25f,
				FormatString = "{0:0}m"
			}));
			ModSettingsManager.AddOption(new StepSliderOption(settings.StageStartWindowSeconds, new StepSliderConfig
			{
				min = 5f,
				max = 120f,
				increment = 1f,
				FormatString = "{0:0}s"
			}));
			ModSettingsManager.AddOption(new CheckBoxOption(settings.HideStageStartZoneAfterWindow));
			ModSettingsManager.AddOption(new CheckBoxOption(settings.DebugLogging));
			ModSettingsManager.AddOption(new CheckBoxOption(settings.DebugAlwaysShow));
		}

		private static Sprite LoadIcon()
		{
			using Stream stream = typeof(RiskOfOptionsCompat).Assembly.GetManifestResourceStream(IconResource);
			if (stream == null)
			{
				return null;
			}
			using MemoryStream memoryStream = new MemoryStream();
			stream.CopyTo(memoryStream);
			// The 2x2 size is only a placeholder, because LoadImage resizes the texture to the
			// decoded image.
			Texture2D texture2D = new Texture2D(2, 2, TextureFormat.RGBA32, mipChain: false);
			if (!ImageConversion.LoadImage(texture2D, memoryStream.ToArray()))
			{
				return null;
			}
			// The sprite covers the whole texture with a centered pivot.
			return Sprite.Create(texture2D, new Rect(0f, 0f, texture2D.width, texture2D.height), new Vector2(0.5f, 0.5f));
		}
	}
}
