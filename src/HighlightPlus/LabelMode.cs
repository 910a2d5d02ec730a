/*
 * Sets the label display mode, WhenHighlighted (0) or Always (10), with explicit values.
 */
namespace HighlightPlus {
    public enum LabelMode {
        WhenHighlighted = 0,
        Always = 10
    }
}
