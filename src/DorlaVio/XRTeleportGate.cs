/*
 * Switches teleport locomotion on and off as one state by setting the enabled flag on
 * teleportation providers, teleport ray interactor components, their visual controllers and
 * optional line renderers. Awake fills the provider list from the scene when none is assigned, and
 * Start then applies the startup setting through SetTeleportationEnabled, the single path every
 * public method takes. IsTeleportationEnabled records the last requested state, which
 * ToggleTeleportation inverts. Components are toggled, never GameObjects, and null array entries
 * are skipped.
 */
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit.Locomotion.Teleportation;

namespace DorlaVio
{
    /// <summary>
    /// Positively gates XR teleport locomotion without breaking the controller ray.
    ///
    /// True teleport availability is controlled by the TeleportationProvider's
    /// <c>enabled</c> flag: a disabled provider cannot fulfil any teleport
    /// request, regardless of how it was wired in scene.
    /// This script also optionally disables the teleport ray interactor,
    /// visual and line renderer components so the controller visually matches
    /// that state.
    ///
    /// It deliberately does NOT disable the Input Action assets, Locomotion
    /// wiring, continuous-turn / snap-turn providers, or any UI-pointing
    /// components.
    /// </summary>
    [AddComponentMenu("DorlaVio/XR/XR Teleport Gate")]
    public class XRTeleportGate : MonoBehaviour
    {
        /// <summary>
        /// When left empty, Awake replaces this array with the providers found in the scene; an
        /// assigned array, even one holding only null entries, is kept as it is.
        /// </summary>
        [Header("Movement Gate")]
        [Tooltip("The TeleportationProvider(s) to gate. Leave empty to auto-find every provider in the scene on Awake (covers rigs with more than one).")]
        [SerializeField] private TeleportationProvider[] teleportationProviders;

        /// <summary>
        /// Read once, in Start; after that the state changes only through the public methods.
        /// </summary>
        [Tooltip("Whether teleportation is allowed when this component starts. Turn OFF to keep the player unable to teleport (and the ray hidden) until you call EnableTeleportation().")]
        [Header("Startup")]
        [SerializeField] private bool teleportEnabledOnStart = true;

        [Header("Interactor Gate")]
        [Tooltip("The teleport ray INTERACTOR component(s) - NearFarInteractor or XRRayInteractor. Disabling the component (never the GameObject) stops it reading thumbstick input while gated, so it can't silently arm teleport mode and latch stale state that delays the line on re-enable. Assign ONLY the teleport ray interactor, not the UI/grab one. Typed as Behaviour so either interactor type drops in.")]
        [SerializeField] private Behaviour[] teleportInteractors;

        [Header("Visual Gate")]
        [Tooltip("The teleport ray's VISUAL CONTROLLER component(s) - CurveVisualController for a NearFarInteractor, or XRInteractorLineVisual for a classic XRRayInteractor. Assign ONLY the teleport ray's visual; do NOT assign your UI/grab interactor's visual or you'll hide the UI pointer too.")]
        [SerializeField] private Behaviour[] teleportRayVisuals;

        /// <summary>
        /// Line renderers are toggled but not counted, so they never appear in the diagnostic log
        /// totals.
        /// </summary>
        [Tooltip("Optional: the LineRenderer(s) on the teleport ray object(s). Toggled alongside the visual controller so no last-frame line stays frozen on screen.")]
        [SerializeField] private LineRenderer[] teleportLineRenderers;

        [Header("Diagnostics")]
        [Tooltip("Log state changes and how many providers/interactors/visuals were affected.")]
        [SerializeField] private bool enableDiagnosticLogging = false;

        /// <summary>
        /// Set before any component is touched, so it reflects the last request even when every
        /// array is empty or holds only nulls; it stays false until Start runs.
        /// </summary>
        public bool IsTeleportationEnabled { get; private set; }

        private void Awake()
        {
            // Auto-find runs only for a missing or zero-length array, and runs in Awake so the
            // providers are known before Start applies the initial state.
            if (teleportationProviders == null || teleportationProviders.Length == 0)
            {
                // FindObjectsSortMode.None gives no guaranteed order, which does not matter here
                // because every provider receives the same enabled value.
                teleportationProviders = FindObjectsByType<TeleportationProvider>(FindObjectsSortMode.None);
                if (teleportationProviders.Length == 0)
                {
                    Debug.LogWarning($"[{nameof(XRTeleportGate)}] No TeleportationProvider found in the scene; movement cannot be gated.", this);
                    // Returning leaves an empty array, so later calls still toggle interactors and
                    // visuals but report zero providers.
                    return;
                }
                if (enableDiagnosticLogging)
                {
                    Debug.Log($"[{nameof(XRTeleportGate)}] Auto-found {teleportationProviders.Length} " +
                              $"TeleportationProvider(s).", this);
                }
            }
        }

        private void Start()
        {
            // Applies the startup state through the same path as the public methods, so providers
            // and ray match it before the first frame update.
            SetTeleportationEnabled(teleportEnabledOnStart);
        }

        /// <summary>Allow teleportation (move + show the ray). Hook to UnityEvent / demo script.</summary>
        public void EnableTeleportation() => SetTeleportationEnabled(true);

        /// <summary>Block teleportation (stop movement + hide the ray). Hook to UnityEvent / demo script.</summary>
        public void DisableTeleportation() => SetTeleportationEnabled(false);

        /// <summary>Flip the current state. Hook to UnityEvent / demo script.</summary>
        public void ToggleTeleportation() => SetTeleportationEnabled(!IsTeleportationEnabled);

        /// <summary>
        /// Every call reapplies all four groups even when the state has not changed, which also
        /// resyncs components switched elsewhere. Example: ToggleTeleportation while enabled passes
        /// false, disabling interactors, then providers, then visuals, then line renderers.
        /// </summary>
        public void SetTeleportationEnabled(bool enabled)
        {
            IsTeleportationEnabled = enabled;

            int interactorCount = ToggleBehaviours(teleportInteractors, enabled);
            int providerCount = ToggleProviders(enabled);
            int visualCount = ToggleBehaviours(teleportRayVisuals, enabled);
            ToggleLineRenderers(enabled);

            if (enableDiagnosticLogging)
            {
                Debug.Log($"[XRTeleportGate] Teleportation {(enabled ? "ENABLED" : "DISABLED")} - " +
                          $"{providerCount} provider(s), {interactorCount} interactor(s), {visualCount} visual(s); " +
                          "turning and UI untouched.", this);
            }
        }

        /// <summary>
        /// Returns how many non-null providers were set; three entries with one destroyed gives 2,
        /// which feeds the diagnostic log.
        /// </summary>
        private int ToggleProviders(bool enabled)
        {
            int count = 0;
            if (teleportationProviders == null) return count;
            for (int i = 0; i < teleportationProviders.Length; i++)
            {
                if (teleportationProviders[i] == null) continue;
                teleportationProviders[i].enabled = enabled;
                count++;
            }
            return count;
        }

        /// <summary>
        /// Shared by the interactor and visual arrays because both are typed as Behaviour; a null
        /// array counts as zero rather than throwing.
        /// </summary>
        private int ToggleBehaviours(Behaviour[] behaviours, bool enabled)
        {
            int count = 0;
            if (behaviours == null) return count;
            for (int i = 0; i < behaviours.Length; i++)
            {
                if (behaviours[i] == null) continue;
                behaviours[i].enabled = enabled;
                count++;
            }
            return count;
        }

        /// <summary>
        /// Same null handling as ToggleBehaviours, but returns nothing because the log does not
        /// report line renderers.
        /// </summary>
        private void ToggleLineRenderers(bool enabled)
        {
            if (teleportLineRenderers == null) return;
            for (int i = 0; i < teleportLineRenderers.Length; i++)
            {
                if (teleportLineRenderers[i] == null) continue;
                teleportLineRenderers[i].enabled = enabled;
            }
        }
    }
}
