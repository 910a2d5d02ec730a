using UnityEngine;

/// <summary>
/// Obsolete. Coverage is now tracked by zone entry in <see cref="HotspotCoverageManager"/> (checking zone
/// colliders under its <c>zoneRoots</c>), not by ray-hits on Hotspot objects - so there's nothing for this
/// script to do anymore.
///
/// This file is kept (rather than deleted) only so references to it in older scene/prefab YAML don't show up
/// as "missing script" warnings in the Inspector. It does nothing and holds no data - it's safe to delete the
/// script asset and remove the <c>Hotspot</c> component from every GameObject that still has it.
/// </summary>
[System.Obsolete("No longer used - coverage is tracked via zone entry in HotspotCoverageManager. Safe to delete this script and any GameObjects' Hotspot components.")]
public class Hotspot : MonoBehaviour
{
}
