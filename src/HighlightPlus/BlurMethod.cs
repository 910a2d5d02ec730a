/*
 * Chooses Gaussian or Kawase blur, with explicit values 0 and 1.
 */
using UnityEngine;

namespace HighlightPlus {
    public enum BlurMethod {
        Gaussian = 0,
        Kawase = 1
    }

}
