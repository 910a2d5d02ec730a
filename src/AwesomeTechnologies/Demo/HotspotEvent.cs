/*
 * Inspector-assignable UnityEvent that passes one GameObject to each listener.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace AwesomeTechnologies.Demo
{
    [Serializable]
    public class HotspotEvent : UnityEvent<GameObject> { }
}
