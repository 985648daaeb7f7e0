/*
 * Writes debug-only log output about sacrifice zones. The controller calls LogNewZones every frame
 * while DebugLogging is on, and a set of instance IDs makes each zone log once. DumpAll runs on
 * the dump key. It logs every live zone, then the components of the stage-start spawner's prefab,
 * or a note that there is none. LogZone builds one multi-line entry from the zone's flags, its
 * shape, its timer, the ZoneScanner outcome and candidate scenes, and reflected field values.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using RoR2;
using RoR2.EntityLogic;
using UnityEngine;
namespace ReincarnationDisplay
{
	internal static class ZoneDebugDump
	{
		/// <summary>
		/// Never cleared, so a zone ID already seen is not logged again for as long as the plugin
		/// runs.
		/// </summary>
		private static readonly HashSet<int> loggedZoneIds = new HashSet<int>();

		/// <summary>
		/// Shared buffer handed to GetCollectionCandidates and read straight back in LogZone.
		/// </summary>
		private static readonly List<SceneDef> candidates = new List<SceneDef>();

		public static void LogNewZones()
		{
			foreach (CursedBookSacrificeZone zone in CursedBookSacrificeZone.instanceList)
			{
				// The Unity bool check skips destroyed zones, and Add returns false for an ID
				// already logged.
				if (zone && loggedZoneIds.Add(zone.GetInstanceID()))
				{
					LogZone(zone, "New sacrifice zone");
				}
			}
		}

		public static void DumpAll()
		{
			// A stage age of -1 in the log means no stage instance existed.
			float stageAge = Stage.instance != null ? Stage.instance.entryTime.timeSince : -1f;
			ReincarnationDisplayPlugin.Log.LogInfo($"=== Sacrifice zone dump: scene={SceneCatalog.mostRecentSceneDef?.cachedName} stageAge={stageAge:0.00}s zones={CursedBookSacrificeZone.instanceList.Count} ===");
			foreach (CursedBookSacrificeZone zone in CursedBookSacrificeZone.instanceList)
			{
				if (zone)
				{
					LogZone(zone, "Sacrifice zone");
				}
			}
			DLC4SacrificeZoneSpawner spawner = DLC4SacrificeZoneSpawner.instance;
			// Each link is null-checked, so a missing spawner or card falls through to the "no
			// spawner" message.
			GameObject prefab = spawner && spawner.reincarnateCard ? spawner.reincarnateCard.prefab : null;
			if (prefab)
			{
				StringBuilder stringBuilder = new StringBuilder();
				stringBuilder.AppendLine("Stage-start spawn card prefab '" + prefab.name + "':");
				AppendComponents(stringBuilder, prefab);
				ReincarnationDisplayPlugin.Log.LogInfo(stringBuilder.ToString());
			}
			else
			{
				ReincarnationDisplayPlugin.Log.LogInfo("No DLC4SacrificeZoneSpawner in this scene.");
			}
		}

		private static void LogZone(CursedBookSacrificeZone zone, string title)
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.AppendLine($"{title} '{GetPath(zone.transform)}' active={zone.gameObject.activeInHierarchy} position={zone.transform.position}");
			stringBuilder.AppendLine($"  behaviour={zone.behaviour} isDisabled={zone.isDisabled} " + $"runFlag={zone.runFlagCondition}:'{zone.runFlagName}'={zone.runFlagConditionResult} pageRequirement={zone.pageRequirement}");
			stringBuilder.AppendLine($"  reroll={zone.useRerollSceneInstead} next={zone.useNextSceneInstead} explicit={zone.useExplicitSceneInstead} " + $"explicitScene={zone.explicitScene?.cachedName} sceneCollection={zone.sceneCollection?.name} " + $"sceneTierCollection={zone.sceneTierCollection?.name} doNotIncrementStageNumber={zone.doNotIncrementStageNumber}");
			stringBuilder.AppendLine("  shape=" + DescribeShape(zone.zone));
			Timer timer = zone.GetComponent<Timer>();
			if (timer)
			{
				float stageAge = Stage.instance != null ? Stage.instance.entryTime.timeSince : -1f;
				stringBuilder.AppendLine($"  timer running={timer.timerRunning} stopwatch={timer.stopwatch:0.00}/{timer.duration} stageAge={stageAge:0.00}s");
			}
			// Outcome and candidates are computed only inside a run.
			if (Run.instance)
			{
				string outcome = ZoneScanner.DescribeOutcome(zone, out var keepsStageCount);
				stringBuilder.AppendLine($"  outcome='{outcome}' keepsStageCount={keepsStageCount}");
				// Candidates are listed only for zones that choose from a scene collection rather
				// than an explicit, next or reroll scene.
				if (!zone.useExplicitSceneInstead && !zone.useNextSceneInstead && !zone.useRerollSceneInstead)
				{
					ZoneScanner.GetCollectionCandidates(zone, candidates);
					stringBuilder.Append("  candidates:");
					foreach (SceneDef candidate in candidates)
					{
						stringBuilder.Append($" {candidate.cachedName} ({ZoneScanner.SceneName(candidate)}, {candidate.sceneType})");
					}
					stringBuilder.AppendLine();
				}
			}
			AppendComponents(stringBuilder, zone.gameObject);
			ReincarnationDisplayPlugin.Log.LogInfo(stringBuilder.ToString());
		}

		/// <summary>
		/// Tests the shape types in a fixed order. An unknown shape prints its full type name, and
		/// a null zone prints "none".
		/// </summary>
		private static string DescribeShape(IZone zone)
		{
			VerticalTubeZone tube = zone as VerticalTubeZone;
			if (tube != null)
			{
				return $"VerticalTubeZone radius={tube.radius} enabled={tube.enabled}";
			}
			SphereZone sphere = zone as SphereZone;
			if (sphere != null)
			{
				return $"SphereZone radius={sphere.radius} inverted={sphere.isInverted} enabled={sphere.enabled}";
			}
			BoxZone box = zone as BoxZone;
			if (box != null)
			{
				// Half extents come from world scale, so a lossyScale of (10, 4, 10) prints (5, 2,
				// 5).
				return $"BoxZone halfExtents={box.transform.lossyScale * 0.5f} inverted={box.isInverted} enabled={box.enabled}";
			}
			return zone?.GetType().FullName ?? "none";
		}

		private static void AppendComponents(StringBuilder builder, GameObject root)
		{
			// Passing true includes inactive children, so disabled parts of a zone are still
			// listed.
			foreach (Component component in root.GetComponentsInChildren<Component>(true))
			{
				if (!component)
				{
					continue;
				}
				Type type = component.GetType();
				builder.Append("  [" + GetPath(component.transform) + "] " + type.FullName);
				Behaviour behaviour = component as Behaviour;
				if (behaviour != null)
				{
					builder.Append(behaviour.enabled ? "" : " (disabled)");
				}
				builder.AppendLine();
				// Components in a UnityEngine namespace print only their path and type line.
				if (type.Namespace != null && type.Namespace.StartsWith("UnityEngine"))
				{
					continue;
				}
				foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				{
					// A field counts as serialized when it is public or marked SerializeField.
					// Only primitive, enum and string values are printed, so references and
					// structs are left out.
					bool serialized = field.IsPublic || field.IsDefined(typeof(SerializeField), inherit: false);
					Type fieldType = field.FieldType;
					if (serialized && (fieldType.IsPrimitive || fieldType.IsEnum || fieldType == typeof(string)))
					{
						builder.AppendLine($"      {field.Name}={field.GetValue(component)}");
					}
				}
			}
		}

		/// <summary>
		/// Walks up to the root, prepending each parent's name. For example, Zone under Holder
		/// under Root gives "Root/Holder/Zone".
		/// </summary>
		private static string GetPath(Transform transform)
		{
			string path = transform.name;
			for (Transform parent = transform.parent; parent; parent = parent.parent)
			{
				path = parent.name + "/" + path;
			}
			return path;
		}
	}
}
