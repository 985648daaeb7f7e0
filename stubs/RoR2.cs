// Stand-in for the game (RoR2, RoR2.UI, RoR2.EntityLogic), not the game itself: the types and members
// the plug-in reads, plus what the host's part sets to build a stage. Zone bounds, item counts, timers,
// stage clocks and catalogs are worked out from what the host set up.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace RoR2
{
	public enum TeamIndex : sbyte { None = -1, Neutral, Player, Monster }

	public struct LayerIndex
	{
		public int intVal;

		public LayerMask mask => 1 << intVal;

		public static readonly LayerIndex world = new LayerIndex { intVal = 11 };
	}

	public sealed class ItemDef : ScriptableObject
	{
		public string nameToken;
	}

	public sealed class BuffDef : ScriptableObject
	{
	}

	public sealed class ExpansionDef : ScriptableObject
	{
	}

	public static class DLC4Content
	{
		public static class Items
		{
			public static readonly ItemDef PageDie = new ItemDef { name = "PageDie", nameToken = "ITEM_PAGEDIE_NAME" };

			public static readonly ItemDef RoamingItemDisable = new ItemDef { name = "RoamingItemDisable", nameToken = "ITEM_ROAMINGITEMDISABLE_NAME" };
		}

		public static class Buffs
		{
			public static readonly BuffDef CursedBookReadyForSacrifice = new BuffDef { name = "CursedBookReadyForSacrifice" };
		}
	}

	public static class Language
	{
		/// <summary>
		/// Filled by the host: token to text.
		/// </summary>
		public static readonly Dictionary<string, string> strings = new Dictionary<string, string>();

		public static string GetString(string token) => token != null && strings.TryGetValue(token, out string text) ? text : token;
	}

	public class Inventory : MonoBehaviour
	{
		private readonly Dictionary<ItemDef, int> counts = new Dictionary<ItemDef, int>();

		private readonly Dictionary<ItemDef, int> disabled = new Dictionary<ItemDef, int>();

		public void GiveItem(ItemDef itemDef, int count = 1) => counts[itemDef] = GetItemCountTotal(itemDef) + count;

		/// <summary>
		/// Host side: how many of the held copies are disabled.
		/// </summary>
		public void SetDisabledCount(ItemDef itemDef, int count) => disabled[itemDef] = count;

		public int GetItemCountTotal(ItemDef itemDef) => counts.TryGetValue(itemDef, out int count) ? count : 0;

		public int GetItemCountEffective(ItemDef itemDef) => Math.Max(0, GetItemCountTotal(itemDef) - (disabled.TryGetValue(itemDef, out int off) ? off : 0));
	}

	public class HealthComponent : MonoBehaviour
	{
		public float health = 100f;

		public bool alive => health > 0f;
	}

	public class CharacterBody : MonoBehaviour
	{
		public static readonly List<CharacterBody> instancesList = new List<CharacterBody>();

		private readonly HashSet<BuffDef> buffs = new HashSet<BuffDef>();

		public TeamIndex teamIndex;

		public Vector3 corePosition => transform.position;

		public HealthComponent healthComponent => GetComponent<HealthComponent>();

		public Inventory inventory => GetComponent<Inventory>();

		public bool HasBuff(BuffDef buffDef) => buffs.Contains(buffDef);

		/// <summary>
		/// Buffs here form a set, so a second AddBuff changes nothing and a single RemoveBuff
		/// clears the buff; RoR2 counts buff stacks, and each RemoveBuff takes off one.
		/// </summary>
		public void AddBuff(BuffDef buffDef) => buffs.Add(buffDef);

		public void RemoveBuff(BuffDef buffDef) => buffs.Remove(buffDef);

		private void Awake() => instancesList.Add(this);

		private void OnDestroy() => instancesList.Remove(this);
	}

	public static class Util
	{
		/// <summary>
		/// Copies of the page held by the team's bodies.
		/// </summary>
		public static int GetTotalPageCountFromTeam(TeamIndex teamIndex, bool requireAlive, bool includeDisabled)
		{
			ItemDef page = DLC4Content.Items.PageDie;
			return CharacterBody.instancesList.Where(b => b.teamIndex == teamIndex && b.inventory && (!requireAlive || (b.healthComponent && b.healthComponent.alive)))
				.Sum(b => includeDisabled ? b.inventory.GetItemCountTotal(page) : b.inventory.GetItemCountEffective(page));
		}

		/// <summary>
		/// Unchanged: the stand-in has one player.
		/// </summary>
		public static int ScalePageRequirement(int requirement) => requirement;
	}

	public class Run : MonoBehaviour
	{
		private const int StagesPerLoop = 5;

		public static Run instance { get; private set; }

		public int stageClearCount;

		public SceneDef nextStageScene;

		public readonly List<ExpansionDef> enabledExpansions = new List<ExpansionDef>();

		public int loopClearCount => stageClearCount / StagesPerLoop;

		public int stageClearCountInCurrentLoop => stageClearCount % StagesPerLoop;

		public bool IsExpansionEnabled(ExpansionDef expansionDef) => enabledExpansions.Contains(expansionDef);

		private void Awake() => instance = this;

		public struct FixedTimeStamp
		{
			private readonly float t;

			private FixedTimeStamp(float t)
			{
				this.t = t;
			}

			public static FixedTimeStamp now => new FixedTimeStamp(Time.time);

			public float timeSince => Time.time - t;
		}
	}

	public class Stage : MonoBehaviour
	{
		public static Stage instance { get; private set; }

		public Run.FixedTimeStamp entryTime;

		private void Awake()
		{
			instance = this;
			entryTime = Run.FixedTimeStamp.now;
		}
	}

	public enum SceneType { Invalid, Stage, Intermission, Menu }

	public sealed class SceneDef : ScriptableObject
	{
		public string cachedName;

		public string nameToken;

		public int stageOrder;

		public SceneType sceneType = SceneType.Stage;

		public ExpansionDef requiredExpansion;

		public SceneDef loopedSceneDef;
	}

	public static class SceneCatalog
	{
		public static SceneDef[] allSceneDefs = new SceneDef[0];

		public static SceneDef mostRecentSceneDef;
	}

	public sealed class SceneCollection : ScriptableObject
	{
		public SceneEntry[] sceneEntries = new SceneEntry[0];

		public struct SceneEntry
		{
			public SceneDef sceneDef;

			public SceneDef fallbackSceneDef;
		}
	}

	/// <summary>
	/// One scene collection for each stage of a loop.
	/// </summary>
	public sealed class SceneTierCollection : ScriptableObject
	{
		public SceneCollection[] tiers = new SceneCollection[0];

		public SceneCollection GetSceneCollection(int stageNumber) => stageNumber >= 1 && stageNumber <= tiers.Length ? tiers[stageNumber - 1] : null;
	}

	public sealed class SpawnCard : ScriptableObject
	{
		public GameObject prefab;
	}

	public class DLC4SacrificeZoneSpawner : MonoBehaviour
	{
		public static DLC4SacrificeZoneSpawner instance { get; private set; }

		public SpawnCard reincarnateCard;

		private void Awake() => instance = this;
	}

	public interface IZone
	{
		bool IsInBounds(Vector3 position);
	}

	public class VerticalTubeZone : MonoBehaviour, IZone
	{
		public float radius;

		public bool IsInBounds(Vector3 position) => new Vector2(position.x - transform.position.x, position.z - transform.position.z).sqrMagnitude <= radius * radius;
	}

	public class SphereZone : MonoBehaviour, IZone
	{
		public float radius;

		public bool isInverted;

		public bool IsInBounds(Vector3 position) => (position - transform.position).sqrMagnitude <= radius * radius != isInverted;
	}

	public class BoxZone : MonoBehaviour, IZone
	{
		public bool isInverted;

		public bool IsInBounds(Vector3 position)
		{
			Vector3 offset = position - transform.position;
			Vector3 half = transform.lossyScale * 0.5f;
			return (Math.Abs(offset.x) <= half.x && Math.Abs(offset.y) <= half.y && Math.Abs(offset.z) <= half.z) != isInverted;
		}
	}

	public class CursedBookSacrificeZone : MonoBehaviour
	{
		public enum Behaviour { ChangeScene, EnableArtifactWorld }

		public enum PageRequirements { None, ChampionRush, Providence }

		public static readonly List<CursedBookSacrificeZone> instanceList = new List<CursedBookSacrificeZone>();

		public Behaviour behaviour;

		public bool isDisabled;

		public bool runFlagCondition;

		public string runFlagName = "";

		public bool runFlagConditionResult = true;

		public PageRequirements pageRequirement;

		public bool useRerollSceneInstead;

		public bool useNextSceneInstead;

		public bool useExplicitSceneInstead;

		public SceneDef explicitScene;

		public SceneCollection sceneCollection;

		public SceneTierCollection sceneTierCollection;

		public bool doNotIncrementStageNumber;

		public IZone zone;

		public bool ShouldPreventStageCounterIncrement => doNotIncrementStageNumber;

		private void Awake() => instanceList.Add(this);

		private void OnDestroy() => instanceList.Remove(this);
	}
}

namespace RoR2.EntityLogic
{
	/// <summary>
	/// While it runs, its stopwatch advances with the frames; it stops at duration.
	/// </summary>
	public class Timer : MonoBehaviour
	{
		public float duration;

		public float stopwatch;

		public bool timerRunning;

		private void Update()
		{
			if (!timerRunning)
			{
				return;
			}
			stopwatch += Time.deltaTime;
			if (stopwatch >= duration)
			{
				stopwatch = duration;
				timerRunning = false;
			}
		}
	}
}

namespace RoR2.UI
{
	public class HUD : MonoBehaviour
	{
		public static event Action<HUD> onHudTargetChangedGlobal;

		public GameObject targetBodyObject;

		public KeyItemIcon keyItemIcon;

		public ContextManager contextManager;

		private GameObject previousTarget;

		/// <summary>
		/// The target is checked each frame; a change fires the global event.
		/// </summary>
		private void Update()
		{
			if (targetBodyObject != previousTarget)
			{
				previousTarget = targetBodyObject;
				onHudTargetChangedGlobal?.Invoke(this);
			}
		}
	}

	public class KeyItemIcon : MonoBehaviour
	{
		public Transform extraDisplayHolder;
	}

	public class ContextManager : MonoBehaviour
	{
	}

	public class HGTextMeshProUGUI : TextMeshProUGUI
	{
	}
}
