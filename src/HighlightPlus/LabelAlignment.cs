/*
 * Offers label alignment choices Auto, Left and Right, implicitly numbered 0 to 2.
 */
namespace HighlightPlus {
    public enum LabelAlignment {
        Auto,
        Left,
        Right
    }
}
