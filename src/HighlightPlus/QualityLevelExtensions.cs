/*
 * Reports whether a quality level uses multiple offsets: true only for Medium and High.
 */
namespace HighlightPlus
{
    public static class QualityLevelExtensions
    {
        public static bool UsesMultipleOffsets(this QualityLevel qualityLevel)
        {
            return qualityLevel == QualityLevel.Medium || qualityLevel == QualityLevel.High;
        }
    }
}
