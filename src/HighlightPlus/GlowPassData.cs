/*
 * Holds one glow pass's settings: an offset, an alpha and an HDR color.
 */
using UnityEngine;

namespace HighlightPlus {
    [System.Serializable]
    public struct GlowPassData {
        public float offset;
        public float alpha;
        [ColorUsage(true, true)] public Color color;
    }

}
