// Stand-in for Calcatz.Pinnr: world-to-screen marker elements, plain (the target they follow).
using UnityEngine;

namespace Calcatz.Pinnr
{
    public class PinnrElementBase : MonoBehaviour
    {
        public Transform worldSpaceTargetObject;
    }

    public class PinnrElementUGUI : PinnrElementBase
    {
    }
}
