/*
 * Names three hit effect modes, Overlay, InnerGlow and LocalHit, numbered 0 to 2.
 */
namespace HighlightPlus {
    public enum HitFxMode {
        Overlay = 0,
        InnerGlow = 1,
        LocalHit = 2
    }
}
