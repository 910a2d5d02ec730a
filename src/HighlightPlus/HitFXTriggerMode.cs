/*
 * Names hit effect trigger choices with explicit values 0 and 10, not 0 and 1.
 */
namespace HighlightPlus {
    public enum HitFXTriggerMode {
        Scripting = 0,
        WhenHighlighted = 10,
    }
}
