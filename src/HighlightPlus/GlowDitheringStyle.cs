/*
 * Names two glow dithering styles, Pattern and Noise, implicitly 0 and 1.
 */
namespace HighlightPlus {
   public enum GlowDitheringStyle {
        Pattern,
        Noise
    }
}
