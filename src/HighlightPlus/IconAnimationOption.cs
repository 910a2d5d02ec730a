/*
 * Offers icon animation choices None (0) or VerticalBounce (10), with explicit values.
 */
namespace HighlightPlus {
public enum IconAnimationOption { None = 0, VerticalBounce = 10 }
}
