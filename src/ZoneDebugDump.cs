using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using RoR2;
using RoR2.EntityLogic;
using UnityEngine;
using Object = UnityEngine.Object;
namespace ReincarnationDisplay
{
	/// <summary>
	/// Debug output only; every entry point is gated on DebugLogging by its callers.
	/// </summary>
	internal static class ZoneDebugDump
	{
		/// <summary>
		/// Instance IDs of zones already logged, so LogNewZones prints each zone once; the set is
		/// never cleared.
		/// </summary>
		private static readonly HashSet<int> loggedZoneIds = new HashSet<int>();

		private static readonly List<SceneDef> candidates = new List<SceneDef>();

		public static void LogNewZones()
		{
			foreach (CursedBookSacrificeZone instance in CursedBookSacrificeZone.instanceList)
			{
				if ((bool)(Object)instance && loggedZoneIds.Add(((Object)instance).GetInstanceID()))
				{
					LogZone(instance, "New sacrifice zone");
				}
			}
		}

		public static void DumpAll()
		{
			// -1 marks that no stage exists, keeping the column numeric.
			float num = (((Object)(object)Stage.instance != (Object)null) ? Stage.instance.entryTime.timeSince : (-1f));
			ReincarnationDisplayPlugin.Log.LogInfo((object)(string.Format("=== Sacrifice zone dump: scene={0} stageAge={1:0.00}s ", SceneCatalog.mostRecentSceneDef?.cachedName, num) + $"zones={CursedBookSacrificeZone.instanceList.Count} ==="));
			foreach (CursedBookSacrificeZone instance in CursedBookSacrificeZone.instanceList)
			{
				if ((bool)(Object)instance)
				{
					LogZone(instance, "Sacrifice zone");
				}
			}
			DLC4SacrificeZoneSpawner instance2 = DLC4SacrificeZoneSpawner.instance;
			// Logs the spawner's stage-start prefab, because that zone may not be spawned yet when
			// the dump runs.
			GameObject val = ((bool)(Object)instance2 && (bool)(Object)instance2.reincarnateCard) ? instance2.reincarnateCard.prefab : null;
			if ((bool)(Object)val)
			{
				StringBuilder stringBuilder = new StringBuilder();
				stringBuilder.AppendLine("Stage-start spawn card prefab '" + ((Object)val).name + "':");
				AppendComponents(stringBuilder, val);
				ReincarnationDisplayPlugin.Log.LogInfo((object)stringBuilder.ToString());
			}
			else
			{
				ReincarnationDisplayPlugin.Log.LogInfo((object)"No DLC4SacrificeZoneSpawner in this scene.");
			}
		}

		private static void LogZone(CursedBookSacrificeZone zone, string title)
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.AppendLine($"{title} '{GetPath(((Component)zone).transform)}' active={((Component)zone).gameObject.activeInHierarchy} position={((Component)zone).transform.position}");
			stringBuilder.AppendLine($"  behaviour={zone.behaviour} isDisabled={zone.isDisabled} " + $"runFlag={zone.runFlagCondition}:'{zone.runFlagName}'={zone.runFlagConditionResult} pageRequirement={zone.pageRequirement}");
			stringBuilder.AppendLine($"  reroll={zone.useRerollSceneInstead} next={zone.useNextSceneInstead} explicit={zone.useExplicitSceneInstead} " + $"explicitScene={zone.explicitScene?.cachedName} sceneCollection={((Object)zone.sceneCollection)?.name} " + $"sceneTierCollection={((Object)zone.sceneTierCollection)?.name} doNotIncrementStageNumber={zone.doNotIncrementStageNumber}");
			stringBuilder.AppendLine("  shape=" + DescribeShape(zone.zone));
			Timer component = ((Component)zone).GetComponent<Timer>();
			if ((bool)(Object)component)
			{
				float num = (((Object)(object)Stage.instance != (Object)null) ? Stage.instance.entryTime.timeSince : (-1f));
				stringBuilder.AppendLine($"  timer running={component.timerRunning} stopwatch={component.stopwatch:0.00}/{component.duration} stageAge={num:0.00}s");
			}
			// Outcome and candidate lookups need a run, so they are skipped outside one.
			if ((bool)(Object)Run.instance)
			{
				string text = ZoneScanner.DescribeOutcome(zone, out var keepsStageCount);
				stringBuilder.AppendLine($"  outcome='{text}' keepsStageCount={keepsStageCount}");
				// Candidates are listed only when the zone picks from a scene collection rather
				// than a fixed, next or reroll scene.
				if (!zone.useExplicitSceneInstead && !zone.useNextSceneInstead && !zone.useRerollSceneInstead)
				{
					// Shared list is refilled on each call, so contents only hold until the next
					// zone is logged.
					ZoneScanner.GetCollectionCandidates(zone, candidates);
					stringBuilder.Append("  candidates:");
					foreach (SceneDef candidate in candidates)
					{
						stringBuilder.Append($" {candidate.cachedName} ({ZoneScanner.SceneName(candidate)}, {candidate.sceneType})");
					}
					stringBuilder.AppendLine();
				}
			}
			AppendComponents(stringBuilder, ((Component)zone).gameObject);
			ReincarnationDisplayPlugin.Log.LogInfo((object)stringBuilder.ToString());
		}

		/// <summary>
		/// Falls back to the type's full name for unknown zone shapes and "none" when there is no
		/// zone.
		/// </summary>
		private static string DescribeShape(IZone zone)
		{
			VerticalTubeZone val = (VerticalTubeZone)(object)((zone is VerticalTubeZone) ? zone : null);
			if (val != null)
			{
				return $"VerticalTubeZone radius={val.radius} enabled={((Behaviour)val).enabled}";
			}
			SphereZone val2 = (SphereZone)(object)((zone is SphereZone) ? zone : null);
			if (val2 != null)
			{
				return $"SphereZone radius={val2.radius} inverted={val2.isInverted} enabled={((Behaviour)val2).enabled}";
			}
			BoxZone val3 = (BoxZone)(object)((zone is BoxZone) ? zone : null);
			if (val3 != null)
			{
				// Half extents come from lossy scale, assuming a unit box scaled by its transform.
				return $"BoxZone halfExtents={((Component)val3).transform.lossyScale * 0.5f} inverted={val3.isInverted} enabled={((Behaviour)val3).enabled}";
			}
			return ((object)zone)?.GetType().FullName ?? "none";
		}

		private static void AppendComponents(StringBuilder builder, GameObject root)
		{
			// Includes inactive children, since zones can sit on disabled objects.
			Component[] componentsInChildren = root.GetComponentsInChildren<Component>(true);
			foreach (Component val in componentsInChildren)
			{
				if (!(Object)val)
				{
					continue;
				}
				Type type = ((object)val).GetType();
				builder.Append("  [" + GetPath(val.transform) + "] " + type.FullName);
				Behaviour val2 = (Behaviour)(object)((val is Behaviour) ? val : null);
				if (val2 != null)
				{
					builder.Append(val2.enabled ? "" : " (disabled)");
				}
				builder.AppendLine();
				// Engine components are listed by name only; their fields are skipped to keep the
				// dump short.
				if (type.Namespace != null && type.Namespace.StartsWith("UnityEngine"))
				{
					continue;
				}
				FieldInfo[] fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				foreach (FieldInfo field in fields)
				{
					// Only fields Unity would serialize, public or marked SerializeField, and only
					// simple values, so no nested objects are expanded.
					bool flag = field.IsPublic || field.IsDefined(typeof(SerializeField), inherit: false);
					Type fieldType = field.FieldType;
					if (flag && (fieldType.IsPrimitive || fieldType.IsEnum || fieldType == typeof(string)))
					{
						builder.AppendLine($"      {field.Name}={field.GetValue(val)}");
					}
				}
			}
		}

		/// <summary>
		/// Builds the full hierarchy path, e.g. "Root/Holder/Zone", by walking parents up to the
		/// scene root.
		/// </summary>
		private static string GetPath(Transform transform)
		{
			string text = ((Object)transform).name;
			for (Transform parent = transform.parent; (bool)(Object)parent; parent = parent.parent)
			{
				text = ((Object)parent).name + "/" + text;
			}
			return text;
		}
	}
}
