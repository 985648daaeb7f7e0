/*
 * Finds the cursed-book sacrifice zones the team can currently use, and describes each one's
 * shape, reach, stage-start window and destination wording for the HUD. Scan walks the live zone
 * list, filters it through IsValid and appends a ZoneInfo for each survivor. Along the way it
 * marks whether the body's core position lies inside. Destination checks and wording share one
 * static scene buffer and a reroll cache keyed by scene and run. Most paths read Run.instance, so
 * callers are expected to use this during a run.
 */
using System.Collections.Generic;
using RoR2;
using RoR2.EntityLogic;
using UnityEngine;
using UnityEngine.Networking;

namespace ReincarnationDisplay {
    // Page counts the team needs for the guarded zone kinds, before scaling.
    internal static class ZoneScanner {
        private const int ChampRushPageRequirement = 3;
        private const int ProvidencePageRequirement = 6;
        /// <summary>
        /// A tube or sphere radius at or above this is reported as ZoneShape.Everywhere rather than
        /// as a bounded shape.
        /// </summary>
        private const float EverywhereRadius = 10000f;

        private static readonly List<SceneDef> rerollCandidates = new List<SceneDef>();

        /// <summary>
        /// Returns None without a page, run, live body or inventory. A page that is held in total
        /// but has no effective count gives Disabled.
        /// </summary>
        public static PageState GetPageState(CharacterBody body) {
            ItemDef def = DLC4Content.Items.PageDie;
            if (!body || !Run.instance || !def || !body.healthComponent || !body.healthComponent.alive) {
                return PageState.None;
            }

            Inventory inventory = body.inventory;
            if (!inventory || inventory.GetItemCountTotal(def) <= 0) {
                return PageState.None;
            }

            return inventory.GetItemCountEffective(def) <= 0 ? PageState.Disabled : PageState.Usable;
        }

        // Why the page isn't usable, named after the disabling item when the body holds one.
        public static string DescribeDisabledCause(CharacterBody body) {
            ItemDef def = DLC4Content.Items.RoamingItemDisable;
            Inventory inventory = body ? body.inventory : null;
            // Without that item the cause stays generic, even though the page may be disabled for
            // some other reason.
            if (def && inventory && inventory.GetItemCountTotal(def) > 0) {
                return "Disabled by " + Language.GetString(def.nameToken);
            }

            return "Page is disabled";
        }

        public static bool HasReadyBuff(CharacterBody body) {
            BuffDef buff = DLC4Content.Buffs.CursedBookReadyForSacrifice;
            return buff && body && body.HasBuff(buff);
        }

        /// <summary>
        /// Appends to results without clearing it, and returns the index of the first appended zone
        /// the body is inside, or -1. For example, if the second appended zone is the first
        /// containing the player, it returns results.Count before the call plus 1.
        /// </summary>
        public static int Scan(CharacterBody body, List<ZoneInfo> results) {
            int teamPageCount = Util.GetTotalPageCountFromTeam(TeamIndex.Player, true, true);
            Vector3 position = body.corePosition;
            int playerInside = -1;

            foreach (CursedBookSacrificeZone zone in CursedBookSacrificeZone.instanceList) {
                if (!IsValid(zone, teamPageCount)) {
                    continue;
                }

                var info = Describe(zone);

                // Skips a stage-start zone once its window has run out, if the setting is enabled.
                if (info.IsStageStart && info.WindowRemaining <= 0f && ReincarnationDisplayPlugin.Settings.HideStageStartZoneAfterWindow.Value) {
                    continue;
                }

                info.PlayerInside = zone.zone.IsInBounds(position);
                // Only the first containing zone is recorded; later overlapping zones are still
                // added but are not returned.
                if (info.PlayerInside && playerInside < 0) {
                    playerInside = results.Count;
                }

                results.Add(info);
            }

            return playerInside;
        }

        /// <summary>
        /// Shared scratch list, refilled by HasPossibleDestination and DescribeOutcome. Its
        /// contents are only valid until the next call that uses it.
        /// </summary>
        private static readonly List<SceneDef> sceneBuffer = new List<SceneDef>();

        private static bool IsValid(CursedBookSacrificeZone zone, int teamPageCount) {
            if (!zone || !zone.gameObject.activeInHierarchy) {
                return false;
            }

            if (zone.isDisabled || !zone.runFlagConditionResult) {
                return false;
            } 

            // The Unity bool check also rejects a zone component that has been destroyed.
            if (zone.zone is not UnityEngine.Object unityZone || !unityZone) {
                return false;
            }

            // A scene change needs somewhere to go to.
            if (zone.behaviour == CursedBookSacrificeZone.Behaviour.ChangeScene && !HasPossibleDestination(zone)) {
                return false;
            }

            // Requirements are scaled with Util.ScalePageRequirement before comparing. Kinds not
            // listed in RequiredPageCount need 0 pages.
            return teamPageCount >= RequiredPageCount(zone.pageRequirement);
        }

        private static int RequiredPageCount(CursedBookSacrificeZone.PageRequirements requirement) => requirement switch {
            CursedBookSacrificeZone.PageRequirements.ChampionRush => Util.ScalePageRequirement(ChampRushPageRequirement),
            CursedBookSacrificeZone.PageRequirements.Providence => Util.ScalePageRequirement(ProvidencePageRequirement),
            _ => 0,
        };

        /// <summary>
        /// Checks follow the zone's precedence: reroll, then next scene, then its collection, then
        /// the explicit scene. Only the first flag that applies decides.
        /// </summary>
        private static bool HasPossibleDestination(CursedBookSacrificeZone zone) {
            if (zone.useRerollSceneInstead) {
                return GetRerollCandidates().Count > 0;
            }
            if (zone.useNextSceneInstead) {
                // Null on a client, where the next stage comes over the network.
                return !NetworkServer.active || Run.instance.nextStageScene;
            }
            if (!zone.useExplicitSceneInstead) {
                GetCollectionCandidates(zone, sceneBuffer);
                return sceneBuffer.Count > 0;
            }
            // An explicit scene counts only if it is set and its expansion is enabled.
            return zone.explicitScene && CanPickStage(zone.explicitScene);
        }

        // The zone's shape, centre and size, and for a stage-start zone the time left to use it.
        private static ZoneInfo Describe(CursedBookSacrificeZone zone) {
            var result = new ZoneInfo {
                Zone = zone,
                Shape = ZoneShape.Unknown,
                Center = zone.transform.position,
            };

            switch (zone.zone) {
                case VerticalTubeZone tube:
                    // Radius, centre and half extents are left at their defaults for shapes not
                    // matched here (ZoneShape.Unknown).
                    result.Shape = tube.radius >= EverywhereRadius ? ZoneShape.Everywhere : ZoneShape.Tube;
                    result.Center = tube.transform.position;
                    result.Radius = tube.radius;
                    break;
                case SphereZone sphere:
                    result.Shape = sphere.isInverted || sphere.radius >= EverywhereRadius ? ZoneShape.Everywhere : ZoneShape.Sphere;
                    result.Center = sphere.transform.position;
                    result.Radius = sphere.radius;
                    break;
                case BoxZone box:
                    result.Shape = box.isInverted ? ZoneShape.Everywhere : ZoneShape.Box;
                    result.Center = box.transform.position;
                    // A box zone takes its size from its transform's scale, so half the lossy
                    // scale gives the half extents.
                    result.HalfExtents = box.transform.lossyScale * 0.5f;
                    break;
            }

            result.IsStageStart = IsStageStartZone(zone);
            if (result.IsStageStart) {
                result.WindowRemaining = GetWindowRemaining(zone);
            }

            return result;
        }

        // The time left on the zone's timer; on a client it is also capped by the time since the
        // stage began. A zone with no timer uses the window configured in this mod.
        private static float GetWindowRemaining(CursedBookSacrificeZone zone) {
            float elapsed = Stage.instance ? Stage.instance.entryTime.timeSince : 0f;
            var timer = zone.GetComponent<Timer>();
            if (!timer) {
                // For example, a 30 s setting with 12 s since stage entry gives 18. The result may
                // be negative; Show clamps it to 0.
                return ReincarnationDisplayPlugin.Settings.StageStartWindowSeconds.Value - elapsed;
            }

            // A stopped timer counts as no time left.
            float remaining = timer.timerRunning ? (timer.duration - timer.stopwatch) : 0f;
            if (!NetworkServer.active && Stage.instance) {
                // On a client the cap uses time since stage entry. For example, with duration 60
                // and 50 s elapsed, the window is at most 10 s.
                remaining = Mathf.Min(remaining, timer.duration - elapsed);
            }
            return remaining;
        }

        // A reroll zone, or one cloned from the spawner's reincarnation card prefab.
        private static bool IsStageStartZone(CursedBookSacrificeZone zone) {
            if (zone.useRerollSceneInstead) return true;
            DLC4SacrificeZoneSpawner spawner = DLC4SacrificeZoneSpawner.instance;
            GameObject prefab = spawner && spawner.reincarnateCard ? spawner.reincarnateCard.prefab : null;
            // Instantiated prefabs take the prefab's name plus a suffix, hence the prefix match.
            return prefab && zone.gameObject.name.StartsWith(prefab.name);
        }

        // ---- destination wording ----

        public static string DescribeOutcome(CursedBookSacrificeZone zone, out bool keepsStageCount) {
            // The zone's own flag is the default; the artifact-world and reroll cases below
            // override it to false.
            keepsStageCount = zone.ShouldPreventStageCounterIncrement;

            if (zone.behaviour == CursedBookSacrificeZone.Behaviour.EnableArtifactWorld) {
                keepsStageCount = false;
                return "Opens the Veil of Memory";
            }

            if (zone.useRerollSceneInstead) {
                keepsStageCount = false;
                // The wording counts stages from one: with stageClearCount 4 it reads "Reroll
                // stage 5".
                return $"Reroll stage {Run.instance.stageClearCount + 1}";
            }

            if (zone.useNextSceneInstead) {
                return "Continues to the next stage";
            }

            if (!zone.useExplicitSceneInstead) {
                GetCollectionCandidates(zone, sceneBuffer);
                // A single possible scene is named outright; with more than one, the wording falls
                // back to the collection kind.
                if (sceneBuffer.Count == 1) {
                    return "Destination: " + SceneName(sceneBuffer[0]);
                }
                if (zone.sceneTierCollection) {
                    return "Continues to the next stage";
                }
                // A collection whose name contains "Trial" is worded as a Winnowing trial.
                if (zone.sceneCollection && zone.sceneCollection.name.Contains("Trial")) {
                    return "Enters a random Winnowing trial";
                }
                return "Continues to a random stage";
            }

            return zone.explicitScene ? "Destination: " + SceneName(zone.explicitScene) : "Unknown destination";
        }

        private static List<SceneDef> GetRerollCandidates() {
            // Other stages of the current stage's order, cached per scene and run.
            SceneDef current = SceneCatalog.mostRecentSceneDef;
            // The cached list is reused until the scene or the run changes. Callers get the shared
            // list and must not keep it across that change.
            if (current == rerollCandidatesScene && Run.instance == rerollCandidatesRun) {
                return rerollCandidates;
            }

            // The key is updated before the null check, so a missing current scene caches an empty
            // list.
            rerollCandidates.Clear();
            rerollCandidatesScene = current;
            rerollCandidatesRun = Run.instance;
            if (!current) {
                return rerollCandidates;
            }

            foreach (SceneDef scene in SceneCatalog.allSceneDefs) {
                if (scene && scene != current && scene.stageOrder == current.stageOrder && CanPickStage(scene)) {
                    rerollCandidates.Add(scene);
                }
            }
            return rerollCandidates;
        }

        private static SceneDef rerollCandidatesScene;
        private static Run rerollCandidatesRun;

        // The scenes the zone's collection can lead to.
        internal static void GetCollectionCandidates(CursedBookSacrificeZone zone, List<SceneDef> results) {
            results.Clear();
            Run run = Run.instance;
            // A tier collection is looked up for the next stage of the current loop, for example
            // tier 3 after two clears in the loop.
            SceneCollection collection = zone.sceneTierCollection
                ? zone.sceneTierCollection.GetSceneCollection(run.stageClearCountInCurrentLoop + 1)
                : zone.sceneCollection;
            if (!collection) {
                return;
            }

            foreach (SceneCollection.SceneEntry entry in collection.sceneEntries) {
                SceneDef scene = entry.sceneDef;
                if (!scene) {
                    continue;
                }
                if (!CanPickStage(scene)) {
                    // A scene whose expansion is off is replaced by the entry's fallback. The
                    // fallback itself is not checked against expansions.
                    scene = entry.fallbackSceneDef;
                    if (!scene) {
                        continue;
                    }
                }
                // After at least one loop is cleared, the looped variant of the scene is used.
                if (scene.loopedSceneDef && run.loopClearCount > 0) {
                    scene = scene.loopedSceneDef;
                }

                // Duplicates are dropped and first-seen order is kept, so DescribeOutcome's
                // single-candidate check counts distinct scenes.
                if (!results.Contains(scene)) {
                    results.Add(scene);
                }
            }
        }

        // A stage whose required expansion is off can't be entered.
        private static bool CanPickStage(SceneDef def) =>
            !def.requiredExpansion || Run.instance.IsExpansionEnabled(def.requiredExpansion);

        // The stage's token name, the way the HUD spells it; the catalog name otherwise.
        internal static string SceneName(SceneDef def) {
            string name = Language.GetString(def.nameToken);
            // Language.GetString handing back the token itself or an empty string means there is
            // no translation, so the catalog name is used instead.
            return string.IsNullOrEmpty(name) || name == def.nameToken ? def.cachedName : name;
        }
    }
}
