// Stand-in for the BepInEx mod loader (BepInEx, BepInEx.Logging, BepInEx.Configuration,
// BepInEx.Bootstrap), not the loader itself: plug-in start, the log, the config file, key shortcuts
// and the loaded-plug-in table, as far as the plug-in and the host's part use them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class BepInPlugin : Attribute
	{
		public BepInPlugin(string GUID, string Name, string Version)
		{
			this.GUID = GUID;
			this.Name = Name;
			this.Version = Version;
		}

		public string GUID { get; }

		public string Name { get; }

		public string Version { get; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class BepInDependency : Attribute
	{
		public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

		public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
		{
			this.DependencyGUID = DependencyGUID;
			this.Flags = Flags;
		}

		public string DependencyGUID { get; }

		public DependencyFlags Flags { get; }
	}

	public static class Paths
	{
		/// <summary>
		/// Set by the host: the folder of the plug-ins' config files.
		/// </summary>
		public static string ConfigPath { get; set; } = "config";
	}

	public abstract class BaseUnityPlugin : MonoBehaviour
	{
		/// <summary>
		/// Logger and Config are ready before Awake, named after the class's BepInPlugin.
		/// </summary>
		protected BaseUnityPlugin()
		{
			BepInPlugin metadata = GetType().GetCustomAttribute<BepInPlugin>();
			Logger = new ManualLogSource(metadata.Name);
			Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"));
		}

		public ManualLogSource Logger { get; }

		public ConfigFile Config { get; }
	}
}

namespace BepInEx.Logging
{
	public class ManualLogSource
	{
		/// <summary>
		/// Every line written, as "[Level:Source] text".
		/// </summary>
		public static event Action<string> Logged;

		public ManualLogSource(string sourceName)
		{
			SourceName = sourceName;
		}

		public string SourceName { get; }

		public void LogInfo(object data) => Log("Info", data);

		public void LogWarning(object data) => Log("Warning", data);

		public void LogError(object data) => Log("Error", data);

		private void Log(string level, object data)
		{
			string line = $"[{level}:{SourceName}] {data}";
			Console.WriteLine(line);
			Logged?.Invoke(line);
		}
	}
}

namespace BepInEx.Configuration
{
	public abstract class ConfigEntryBase
	{
		internal ConfigEntryBase(ConfigFile configFile, string section, string key, string description)
		{
			ConfigFile = configFile;
			Section = section;
			Key = key;
			Description = description;
		}

		public ConfigFile ConfigFile { get; }

		public string Section { get; }

		public string Key { get; }

		public string Description { get; }

		internal abstract string Serialized { get; }

		internal abstract void Load(string text);
	}

	public sealed class ConfigEntry<T> : ConfigEntryBase
	{
		private T value;

		internal ConfigEntry(ConfigFile configFile, string section, string key, T defaultValue, string description) : base(configFile, section, key, description)
		{
			value = defaultValue;
		}

		/// <summary>
		/// Setting it saves the file.
		/// </summary>
		public T Value
		{
			get => value;
			set
			{
				this.value = value;
				ConfigFile.Save();
			}
		}

		internal override string Serialized => value is float number ? number.ToString(CultureInfo.InvariantCulture) : (value is bool flag ? (flag ? "true" : "false") : value.ToString());

		internal override void Load(string text)
		{
			object parsed = typeof(T) == typeof(bool) ? bool.Parse(text) : (typeof(T) == typeof(float) ? float.Parse(text, CultureInfo.InvariantCulture) : (object)KeyboardShortcut.Deserialize(text));
			value = (T)parsed;
		}
	}

	/// <summary>
	/// Sections in brackets, each entry as its description after "## " and then "Key = Value".
	/// </summary>
	public class ConfigFile
	{
		private readonly Dictionary<string, string> saved = new Dictionary<string, string>();

		private readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();

		public ConfigFile(string configPath)
		{
			ConfigFilePath = configPath;
			if (!File.Exists(configPath))
			{
				return;
			}
			string section = "";
			foreach (string line in File.ReadAllLines(configPath).Select(l => l.Trim()))
			{
				int equals = line.IndexOf('=');
				if (line.StartsWith("[") && line.EndsWith("]"))
				{
					section = line.Substring(1, line.Length - 2);
				}
				else if (!line.StartsWith("#") && equals > 0)
				{
					saved[section + "." + line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
				}
			}
		}

		public string ConfigFilePath { get; }

		/// <summary>
		/// The value saved in the file, else the default.
		/// </summary>
		public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
		{
			ConfigEntry<T> entry = new ConfigEntry<T>(this, section, key, defaultValue, description);
			if (saved.TryGetValue(section + "." + key, out string text))
			{
				entry.Load(text);
			}
			entries.Add(entry);
			Save();
			return entry;
		}

		public void Save()
		{
			StringBuilder builder = new StringBuilder();
			foreach (IGrouping<string, ConfigEntryBase> section in entries.GroupBy(e => e.Section))
			{
				builder.AppendLine("[" + section.Key + "]").AppendLine();
				foreach (ConfigEntryBase entry in section)
				{
					builder.AppendLine("## " + entry.Description).AppendLine(entry.Key + " = " + entry.Serialized).AppendLine();
				}
			}
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ConfigFilePath)));
			File.WriteAllText(ConfigFilePath, builder.ToString());
		}
	}

	public struct KeyboardShortcut
	{
		private readonly KeyCode[] modifiers;

		public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
		{
			MainKey = mainKey;
			this.modifiers = modifiers;
		}

		public KeyCode MainKey { get; }

		public IEnumerable<KeyCode> Modifiers => modifiers ?? new KeyCode[0];

		/// <summary>
		/// True in the frame in which the main key goes down with every modifier held.
		/// </summary>
		public bool IsDown() => Input.GetKeyDown(MainKey) && Modifiers.All(Input.GetKey);

		public override string ToString() => string.Join(" + ", Modifiers.Append(MainKey));

		public static KeyboardShortcut Deserialize(string text)
		{
			KeyCode[] keys = text.Split('+').Select(k => (KeyCode)Enum.Parse(typeof(KeyCode), k.Trim())).ToArray();
			return new KeyboardShortcut(keys.Last(), keys.Take(keys.Length - 1).ToArray());
		}
	}
}

namespace BepInEx.Bootstrap
{
	public class PluginInfo
	{
		public BepInPlugin Metadata { get; internal set; }

		public BaseUnityPlugin Instance { get; internal set; }
	}

	public static class Chainloader
	{
		public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

		/// <summary>
		/// Host side: starts the given plug-ins on one manager object, each after those of the others
		/// that it depends on; a plug-in is in PluginInfos before its Awake runs.
		/// </summary>
		public static void Start(params Type[] pluginTypes)
		{
			GameObject manager = new GameObject("BepInEx_Manager");
			List<Type> pending = pluginTypes.ToList();
			while (pending.Count > 0)
			{
				Type next = pending.First(t => t.GetCustomAttributes<BepInDependency>().All(d => pending.All(p => p.GetCustomAttribute<BepInPlugin>().GUID != d.DependencyGUID)));
				pending.Remove(next);
				PluginInfo info = new PluginInfo { Metadata = next.GetCustomAttribute<BepInPlugin>() };
				PluginInfos[info.Metadata.GUID] = info;
				info.Instance = (BaseUnityPlugin)manager.AddComponent(next);
			}
		}
	}
}
