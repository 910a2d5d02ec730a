/*
 * Chooses Stencil or RayCast detection, with explicit values 0 and 1.
 */
namespace HighlightPlus {
	public enum DetectionMethod {
		Stencil = 0,
		RayCast = 1
	}
}
