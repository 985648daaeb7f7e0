// Stand-in for RiskOfOptions, another plug-in that builds the in-game options menu; not the real one:
// it records what a mod registers (description, icon, options in order) for the host to read.
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using RiskOfOptions.OptionConfigs;
using RiskOfOptions.Options;
using UnityEngine;

namespace RiskOfOptions
{
	[BepInPlugin("com.rune580.riskofoptions", "RiskOfOptions", "2.8.0")]
	public sealed class RiskOfOptionsPlugin : BaseUnityPlugin
	{
	}

	public static class ModSettingsManager
	{
		public static string Description;

		public static Sprite Icon;

		public static readonly List<BaseOption> Options = new List<BaseOption>();

		public static void SetModDescription(string description) => Description = description;

		public static void SetModIcon(Sprite icon) => Icon = icon;

		public static void AddOption(BaseOption option) => Options.Add(option);
	}
}

namespace RiskOfOptions.Options
{
	public abstract class BaseOption
	{
		protected BaseOption(ConfigEntryBase entry)
		{
			Entry = entry;
		}

		public ConfigEntryBase Entry { get; }
	}

	public sealed class CheckBoxOption : BaseOption
	{
		public CheckBoxOption(ConfigEntry<bool> configEntry) : base(configEntry)
		{
		}
	}

	public sealed class StepSliderOption : BaseOption
	{
		public StepSliderOption(ConfigEntry<float> configEntry, StepSliderConfig config) : base(configEntry)
		{
			Config = config;
		}

		public StepSliderConfig Config { get; }
	}
}

namespace RiskOfOptions.OptionConfigs
{
	public class StepSliderConfig
	{
		public float min;

		public float max;

		public float increment;

		public string FormatString;
	}
}
