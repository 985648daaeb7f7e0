/*
 * Attached to a HUD, it rebuilds the zone display every frame. It resolves the HUD's target body,
 * asks ZoneScanner for the page state, and fills the zones list. It then shows the panel, the
 * indicator or neither, and draws or clears the ground rings. The panel is created lazily once the
 * HUD's key item icon exists. The rings object is created in Awake, recreated if it was destroyed,
 * and destroyed with this component.
 */
using System.Collections.Generic;
using RoR2;
using RoR2.UI;
using UnityEngine;
namespace ReincarnationDisplay
{
	internal sealed class ReincarnationDisplayController : MonoBehaviour
	{
		/// <summary>
		/// Seconds a disagreement must last before it is logged; at 60 frames per second that is
		/// about 30 consecutive frames.
		/// </summary>
		private const float BuffMismatchGrace = 0.5f;

		/// <summary>
		/// Cleared at the start of every Update, so the panel and rings never see zones from an
		/// earlier frame.
		/// </summary>
		private readonly List<ZoneInfo> zones = new List<ZoneInfo>();

		private HUD hud;

		private ZoneHudPanel panel;

		private ZoneWorldRings rings;

		/// <summary>
		/// Caches the GetComponent lookup, which is redone only when the HUD's target object
		/// changes.
		/// </summary>
		private GameObject cachedBodyObject;

		private CharacterBody cachedBody;

		private float buffMismatchTime;

		private bool reportedBuffMismatch;

		private void Awake()
		{
			hud = GetComponent<HUD>();
			rings = ZoneWorldRings.Create();
		}

		private void OnDestroy()
		{
			if (rings)
			{
				Destroy(rings.gameObject);
			}
		}

		private void Update()
		{
			PluginConfig settings = ReincarnationDisplayPlugin.Settings;
			CharacterBody targetBody = GetTargetBody();
			zones.Clear();
			// Stays -1 unless a scan runs; any negative value means the target is not in a
			// preferred zone.
			int preferred = -1;
			PageState pageState = ZoneScanner.GetPageState(targetBody);
			PageState shownState = pageState;
			if (shownState == PageState.None && settings.DebugAlwaysShow.Value && targetBody)
			{
				shownState = PageState.Usable;
			}
			bool showRings = shownState != PageState.None;
			if (shownState != PageState.None)
			{
				// Scan returns an index into zones; Show later indexes with it directly.
				preferred = ZoneScanner.Scan(targetBody, zones);
			}
			if (settings.DebugLogging.Value)
			{
				ZoneDebugDump.LogNewZones();
				// Passes the real page state rather than shownState, so DebugAlwaysShow cannot
				// produce mismatch warnings.
				ReportBuffMismatch(targetBody, pageState == PageState.Usable, preferred >= 0);
			}
			// Retried every frame until the key item icon exists, because the panel is anchored to
			// it.
			if (!panel && hud.keyItemIcon)
			{
				panel = ZoneHudPanel.Create(hud, hud.keyItemIcon);
			}
			if (panel)
			{
				int indicatorZones = CountIndicatorZones();
				if (settings.ShowPanel.Value && preferred >= 0)
				{
					// The cause is looked up only when the page is disabled; otherwise null is
					// passed.
					string disabledCause = shownState != PageState.Disabled ? null : ZoneScanner.DescribeDisabledCause(targetBody);
					panel.Show(zones[preferred], disabledCause);
				}
				else if (settings.ShowZoneIndicator.Value && indicatorZones > 0)
				{
					panel.ShowIndicator(indicatorZones, shownState == PageState.Disabled);
				}
				else
				{
					panel.Hide();
				}
			}
			if (!rings)
			{
				rings = ZoneWorldRings.Create();
			}
			if (showRings && settings.ShowWorldRings.Value)
			{
				rings.UpdateRings(zones, targetBody.corePosition, settings.RingMaxDistance.Value);
			}
			else
			{
				rings.Clear();
			}
		}

		private int CountIndicatorZones()
		{
			int count = 0;
			foreach (ZoneInfo zone in zones)
			{
				if (!zone.IsStageStart)
				{
					count++;
				}
			}
			return count;
		}

		private CharacterBody GetTargetBody()
		{
			GameObject targetBodyObject = hud.targetBodyObject;
			if (targetBodyObject != cachedBodyObject)
			{
				cachedBodyObject = targetBodyObject;
				cachedBody = targetBodyObject ? targetBodyObject.GetComponent<CharacterBody>() : null;
			}
			return cachedBody;
		}

		private void ReportBuffMismatch(CharacterBody body, bool usable, bool inZone)
		{
			bool hasBuff = usable && ZoneScanner.HasReadyBuff(body);
			// Agreement, or a page that is not usable, resets both the timer and the warned flag,
			// so each new mismatch can warn once.
			if (!usable || hasBuff == inZone)
			{
				buffMismatchTime = 0f;
				reportedBuffMismatch = false;
				return;
			}
			// Example: mismatched frames of 0.2 s, 0.2 s and then 0.1 s reach 0.5 s on the third
			// frame, which logs once until agreement returns.
			buffMismatchTime += Time.deltaTime;
			if (buffMismatchTime >= BuffMismatchGrace && !reportedBuffMismatch)
			{
				reportedBuffMismatch = true;
				ReincarnationDisplayPlugin.Log.LogWarning($"In-zone mismatch: local check says {inZone}, server buff says {hasBuff} at {body.corePosition}");
			}
		}
	}
}
