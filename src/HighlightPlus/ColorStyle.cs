/*
 * Picks a single color or a gradient, with explicit values 0 and 1.
 */
using UnityEngine;

namespace HighlightPlus {
	public enum ColorStyle {
		SingleColor = 0,
		Gradient = 1
	}
}
