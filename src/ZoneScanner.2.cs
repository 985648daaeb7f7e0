using System.Collections.Generic;
using RoR2;
using RoR2.EntityLogic;
using UnityEngine;

namespace ReincarnationDisplay
{
    internal static class ZoneScanner
    {
        private const int ChampRushPageRequirement = 3;
        private const int ProvidencePageRequirement = 6;
        private const float EverywhereRadius = 10000f;
        private static SceneDef rerollCandidatesScene;
        private static Run rerollCandidatesRun;
        private static readonly List<SceneDef> rerollCandidates =
            new List<SceneDef>();
        private static readonly List<SceneDef> sceneBuffer =
            new List<SceneDef>();

        public static PageState GetPageState(CharacterBody body)
        {
            ItemDef page = DLC4Content.Items.PageDie;
            if (!body || !Run.instance || !page)
            {
                return PageState.None;
            }
            if (!body.healthComponent || !body.healthComponent.alive)
            {
                return PageState.None;
            }
            Inventory inventory = body.inventory;
            if (!inventory || inventory.GetItemCountTotal(page) <= 0)
            {
                return PageState.None;
            }
            // Total count shows the page is held. An effective count of zero means it is held but
            // currently disabled.
            return inventory.GetItemCountEffective(page) <= 0
                ? PageState.Disabled
                : PageState.Usable;
        }

        public static string DescribeDisabledCause(CharacterBody body)
        {
            ItemDef disable = DLC4Content.Items.RoamingItemDisable;
            Inventory inventory = body ? body.inventory : null;
            if (disable && inventory
                && inventory.GetItemCountTotal(disable) > 0)
            {
                // The roaming disable item is named as the cause only when the body holds it;
                // otherwise a generic message is used.
                return "Disabled by "
                    + Language.GetString(disable.nameToken);
            }
            return "Page is disabled";
        }

        public static bool HasReadyBuff(CharacterBody body)
        {
            BuffDef readyBuff =
                DLC4Content.Buffs.CursedBookReadyForSacrifice;
            return readyBuff && body && body.HasBuff(readyBuff);
        }

        /// <summary>
        /// This appends the valid zones to results without clearing it. It returns the index of the
        /// first zone containing the player's core position, or -1 if the player is in none.
        /// </summary>
        public static int Scan(CharacterBody body, List<ZoneInfo> results)
        {
            int teamPageCount = Util.GetTotalPageCountFromTeam(
                TeamIndex.Player, true, true);
            Vector3 position = body.corePosition;
            int playerIndex = -1;
            foreach (CursedBookSacrificeZone zone
                     in CursedBookSacrificeZone.instanceList)
            {
                if (!IsValid(zone, teamPageCount))
                {
                    continue;
                }
                ZoneInfo info = Describe(zone);
                // A stage-start zone whose window has closed can be hidden through config.
                if (info.IsStageStart && info.WindowRemaining <= 0f
                    && ReincarnationDisplayPlugin.Settings
                        .HideStageStartZoneAfterWindow.Value)
                {
                    continue;
                }
                info.PlayerInside = zone.zone.IsInBounds(position);
                if (info.PlayerInside && playerIndex < 0)
                {
                    playerIndex = results.Count;
                }
                results.Add(info);
            }
            return playerIndex;
        }

        private static bool IsValid(CursedBookSacrificeZone zone,
            int teamPageCount)
        {
            if (!zone || !zone.gameObject.activeInHierarchy)
            {
                return false;
            }
            if (zone.isDisabled || !zone.runFlagConditionResult)
            {
                return false;
            }
            // The zone field is checked both as a plain reference and through Unity's
            // destroyed-object check, since the cast to Object is null for non-Unity
            // implementations.
            if (zone.zone as Object == null || !(Object)zone.zone)
            {
                return false;
            }
            if (zone.behaviour == CursedBookSacrificeZone.Behaviour.PortalFire
                && !HasPossibleDestination(zone))
            {
                return false;
            }
            return teamPageCount >= RequiredPageCount(zone.pageRequirement);
        }

        /// <summary>
        /// Page thresholds go through ScalePageRequirement; requirements not listed here need no
        /// pages.
        /// </summary>
        private static int RequiredPageCount(
            CursedBookSacrificeZone.PageRequirements requirement)
        {
            switch (requirement)
            {
                case CursedBookSacrificeZone.PageRequirements
                    .TeamHasChampRushPage:
                    return Util.ScalePageRequirement(
                        ChampRushPageRequirement);
                case CursedBookSacrificeZone.PageRequirements
                    .TeamHasProvidencePage:
                    return Util.ScalePageRequirement(
                        ProvidencePageRequirement);
                default:
                    return 0;
            }
        }

        private static bool HasPossibleDestination(
            CursedBookSacrificeZone zone)
        {
            if (zone.useRerollSceneInstead)
            {
                return GetRerollCandidates().Count > 0;
            }
            if (zone.useNextSceneInstead)
            {
                // Clients treat next-scene zones as possible, because the next stage scene is
                // checked only when running as server.
                return !UnityEngine.Networking.NetworkServer.active
                    || (bool)Run.instance.nextStageScene;
            }
            if (!zone.useExplicitSceneInstead)
            {
                GetCollectionCandidates(zone, sceneBuffer);
                return sceneBuffer.Count > 0;
            }
            return zone.explicitScene && CanPickStage(zone.explicitScene);
        }

        private static ZoneInfo Describe(CursedBookSacrificeZone zone)
        {
            ZoneInfo info = new ZoneInfo
            {
                Zone = zone,
                Shape = ZoneShape.Unknown,
                Center = zone.transform.position
            };
            switch (zone.zone)
            {
                case VerticalTubeZone tube:
                    info.Shape = tube.radius >= EverywhereRadius
                        ? ZoneShape.Everywhere : ZoneShape.Cylinder;
                    info.Center = tube.transform.position;
                    info.Radius = tube.radius;
                    break;
                case SphereZone sphere:
                    info.Shape = (sphere.isInverted
                            || sphere.radius >= EverywhereRadius)
                        ? ZoneShape.Everywhere : ZoneShape.Sphere;
                    info.Center = sphere.transform.position;
                    info.Radius = sphere.radius;
                    break;
                case BoxZone box:
                    info.Shape = box.isInverted
                        ? ZoneShape.Everywhere : ZoneShape.Box;
                    info.Center = box.transform.position;
                    info.HalfExtents = box.transform.lossyScale * 0.5f;
                    break;
            }
            info.IsStageStart = IsStageStartZone(zone);
            if (info.IsStageStart)
            {
                info.WindowRemaining = GetWindowRemaining(zone);
            }
            return info;
        }

        private static float GetWindowRemaining(CursedBookSacrificeZone zone)
        {
            // The window is measured from stage entry. Without a Timer component, the configured
            // window length is used.
            float served = Stage.instance
                ? Stage.instance.entryTime.timeSince : 0f;
            Timer serverTimer = zone.GetComponent<Timer>();
            if (!serverTimer)
            {
                return ReincarnationDisplayPlugin.Settings
                    .StageStartWindowSeconds.Value - served;
            }
            float remaining =
                serverTimer.timerRunning
                    ? serverTimer.duration - serverTimer.stopwatch : 0f;
            // On clients the server stopwatch may lag, so the time left is also capped by the
            // duration minus the local time since stage entry.
            if (!UnityEngine.Networking.NetworkServer.active
                && Stage.instance)
            {
                remaining = Mathf.Min(
                    remaining, serverTimer.duration - served);
            }
            return remaining;
        }

        private static bool IsStageStartZone(CursedBookSacrificeZone zone)
        {
            if (zone.useRerollSceneInstead)
            {
                return true;
            }
            DLC4SacrificeZoneSpawner spawner =
                DLC4SacrificeZoneSpawner.instance;
            GameObject prefab = spawner && spawner.reincarnateCard
                ? spawner.reincarnateCard.prefab : null;
            // A stage-start zone is recognised by its instance name beginning with the spawner's
            // reincarnate prefab name, as clones carry a suffix.
            return prefab
                && zone.gameObject.name.StartsWith(prefab.name);
        }

        public static string DescribeOutcome(CursedBookSacrificeZone zone,
            out bool keepsStageCount)
        {
            // Open-veil and reroll zones always report the stage count as advancing, whatever the
            // zone flag says.
            keepsStageCount = zone.ShouldPreventStageCounterIncrement;
            if (zone.behaviour
                == CursedBookSacrificeZone.Behaviour.OpenVeil)
            {
                keepsStageCount = false;
                return "Opens the Veil of Memory";
            }
            if (zone.useRerollSceneInstead)
            {
                keepsStageCount = false;
                // stageClearCount + 1 is the one-based number of the current stage, e.g. 2 cleared
                // gives "Reroll stage 3".
                return "Reroll stage " + (Run.instance.stageClearCount + 1);
            }
            if (zone.useNextSceneInstead)
            {
                return "Continues to the next stage";
            }
            if (!zone.useExplicitSceneInstead)
            {
                GetCollectionCandidates(zone, sceneBuffer);
                if (sceneBuffer.Count == 1)
                {
                    return "Destination: "
                        + SceneName(sceneBuffer[0]);
                }
                return zone.sceneTierCollection
                    ? "Continues to the next stage"
                    : zone.sceneCollection
                        && zone.sceneCollection.name.Contains("Trial")
                    ? "Enters a random Winnowing trial"
                    : "Continues to a random stage";
            }
            return zone.explicitScene
                ? "Destination: " + SceneName(zone.explicitScene)
                : "Unknown destination";
        }

        private static List<SceneDef> GetRerollCandidates()
        {
            SceneDef current = SceneCatalog.mostRecentSceneDef;
            // Candidates are cached per scene and run, so the catalog is scanned once per stage
            // rather than every frame.
            if (current == rerollCandidatesScene
                && Run.instance == rerollCandidatesRun)
            {
                return rerollCandidates;
            }
            rerollCandidates.Clear();
            rerollCandidatesScene = current;
            rerollCandidatesRun = Run.instance;
            if (!current)
            {
                return rerollCandidates;
            }
            foreach (SceneDef def in SceneCatalog.allSceneDefs)
            {
                if (def && def != current
                    && def.stageOrder == current.stageOrder
                    && CanPickStage(def))
                {
                    rerollCandidates.Add(def);
                }
            }
            return rerollCandidates;
        }

        internal static void GetCollectionCandidates(
            CursedBookSacrificeZone zone, List<SceneDef> results)
        {
            results.Clear();
            Run run = Run.instance;
            // The tier collection is chosen by the one-based stage within the current loop.
            SceneCollection collection = zone.sceneTierCollection
                ? zone.sceneTierCollection.GetSceneCollection(
                    run.stageClearCountInCurrentLoop + 1)
                : zone.sceneCollection;
            if (!collection)
            {
                return;
            }
            foreach (SceneCollection.SceneEntry entry in
                     collection.sceneEntries)
            {
                SceneDef def = entry.sceneDef;
                if (!def)
                {
                    continue;
                }
                // A stage from a disabled expansion is replaced by its fallback. Looped variants
                // apply after the first loop, and duplicates are dropped.
                if (!CanPickStage(def))
                {
                    def = entry.fallbackSceneDef;
                    if (!def)
                    {
                        continue;
                    }
                }
                if (def.loopedSceneDef && run.loopClearCount > 0)
                {
                    def = def.loopedSceneDef;
                }
                if (!results.Contains(def))
                {
                    results.Add(def);
                }
            }
        }

        private static bool CanPickStage(SceneDef def)
        {
            return !def.requiredExpansion
                || Run.instance.IsExpansionEnabled(def.requiredExpansion);
        }

        internal static string SceneName(SceneDef def)
        {
            string display = Language.GetString(def.nameToken);
            // A missing translation returns an empty string or the token itself, so the cached
            // scene name is used instead.
            return string.IsNullOrEmpty(display) || display == def.nameToken
                ? def.cachedName
                : display;
        }

    }
}
