/*
 * Names two glow blend modes, Additive and AlphaBlending, implicitly 0 and 1.
 */
namespace HighlightPlus {
   public enum GlowBlendMode {
        Additive,
        AlphaBlending
    }
}
