/*
 * Names three blocker target scopes with explicit values 0, 1 and 2.
 */
using UnityEngine;

namespace HighlightPlus {
    public enum BlockerTargetOptions {
        OnlyThisObject = 0,
        Children = 1,
        LayerInChildren = 2
    }
}
