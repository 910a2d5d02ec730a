// Stand-in for HighlightPlus.HighlightEffect and HighlightTrigger: plain components holding the highlight state.
using UnityEngine;

namespace HighlightPlus
{
    public class HighlightEffect : MonoBehaviour
    {
        public bool highlighted;
    }

    public class HighlightTrigger : MonoBehaviour
    {
    }
}
