// Stand-in for the headset side: SubsystemManager, UnityEngine.XR.XRDisplaySubsystem, XR Plug-in Management and the XR Interaction Toolkit's teleportation. A plain device whose presence the host sets.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.XR;

namespace UnityEngine
{
    public static class SubsystemManager
    {
        internal static readonly List<object> Live = new List<object>();

        public static void GetSubsystems<T>(List<T> subsystems)
        {
            subsystems.Clear();
            subsystems.AddRange(Live.OfType<T>());
        }
    }
}

namespace UnityEngine.XR
{
    public class XRDisplaySubsystem
    {
        [Flags]
        public enum FoveatedRenderingFlags { None = 0, GazeAllowed = 1 }

        public bool running { get; internal set; }
        /// <summary>
        /// Both foveation settings are only stored here and change no rendering, unlike Unity's
        /// display subsystem.
        /// </summary>
        public float foveatedRenderingLevel { get; set; }
        public FoveatedRenderingFlags foveatedRenderingFlags { get; set; }
    }
}

namespace UnityEngine.XR.Management
{
    public class XRLoader : ScriptableObject
    {
    }

    public sealed class XRManagerSettings : ScriptableObject
    {
        internal static bool HeadsetPresent;

        public XRLoader activeLoader { get; private set; }

        /// <summary>
        /// Initialization succeeds here only when the host has set HeadsetPresent, and only after
        /// one yielded frame. Otherwise activeLoader stays null, as in Unity when no loader starts.
        /// </summary>
        public IEnumerator InitializeLoader()
        {
            yield return null;
            if (!HeadsetPresent) yield break;
            activeLoader = new XRLoader { name = "Headset Loader" };
            SubsystemManager.Live.Add(new XRDisplaySubsystem());
        }

        public void StartSubsystems()
        {
            foreach (var display in SubsystemManager.Live.OfType<XRDisplaySubsystem>()) display.running = true;
        }

        public void StopSubsystems()
        {
            foreach (var display in SubsystemManager.Live.OfType<XRDisplaySubsystem>()) display.running = false;
        }

        public void DeinitializeLoader()
        {
            SubsystemManager.Live.Clear();
            activeLoader = null;
        }
    }

    public sealed class XRGeneralSettings : ScriptableObject
    {
        private static XRGeneralSettings _instance;

        public static XRGeneralSettings Instance => _instance ??= new XRGeneralSettings();

        public XRManagerSettings Manager { get; } = new XRManagerSettings();

        internal static void Reset()
        {
            _instance = null;
            SubsystemManager.Live.Clear();
            XRManagerSettings.HeadsetPresent = false;
        }
    }
}

namespace UnityEngine.XR.Interaction.Toolkit.Locomotion
{
    public abstract class LocomotionProvider : MonoBehaviour
    {
        public event Action<LocomotionProvider> locomotionEnded;

        internal void RaiseLocomotionEnded() => locomotionEnded?.Invoke(this);
    }
}

namespace UnityEngine.XR.Interaction.Toolkit.Locomotion.Teleportation
{
    public class TeleportationProvider : LocomotionProvider
    {
    }

    public class TeleportingEventArgs
    {
    }

    public class BaseTeleportationInteractable : MonoBehaviour
    {
        public UnityEvent<TeleportingEventArgs> teleporting = new UnityEvent<TeleportingEventArgs>();
    }
}
