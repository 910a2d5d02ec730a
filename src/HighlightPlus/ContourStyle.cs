/*
 * Chooses AroundVisibleParts or AroundObjectShape contours, with explicit values 0 and 1.
 */
namespace HighlightPlus {
    public enum ContourStyle {
        AroundVisibleParts = 0,
        AroundObjectShape = 1
    }
}
