/*
 * Lists three alignment choices: HotspotForward, TravelDirection and ClosestForwardOrBackward,
 * with no logic attached.
 */
using AwesomeTechnologies.VolumetricFogAndMist;
using UnityEngine;
using UnityEngine.SceneManagement;
using Newtonsoft.Json;

namespace AwesomeTechnologies.Demo
{
    public enum HotspotAlignmentMode
    {
        HotspotForward,
        TravelDirection,
        ClosestForwardOrBackward
    }
}
