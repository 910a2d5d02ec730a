/*
 * Switches teleport locomotion on and off by enabling or disabling one TeleportationProvider and
 * activating or deactivating whole teleport ray GameObjects. Awake resolves the provider from the
 * scene when none is assigned; Start then applies the startup setting, and every public method
 * funnels into SetTeleportationEnabled, which stores the requested state in IsTeleportationEnabled
 * before applying it.
 */
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit.Locomotion.Teleportation;

namespace DorlaVio
{
    /// <summary>
    /// Toggles teleportation locomotion (the TeleportationProvider and optional
    /// teleport ray objects) without disabling turning or UI pointing.
    /// </summary>
    [AddComponentMenu("DorlaVio/XR/XR Teleportation Toggle")]
    public class XRTeleportationToggle : MonoBehaviour
    {
        [Header("Teleportation References")]
        [Tooltip("The TeleportationProvider on your locomotion setup. This is the definitive teleport kill-switch: while disabled, no teleport request can be fulfilled. If left empty, the script tries to find one in the scene on Awake.")]
        [SerializeField] private TeleportationProvider teleportationProvider;

        /// <summary>
        /// Whole GameObjects are activated and deactivated, so every component and child under each
        /// listed object switches with it.
        /// </summary>
        [Tooltip("The dedicated teleport-ray interactor GameObject(s) that draw the teleport arc/reticle (e.g. the 'Teleport Interactor' under each controller). These are shown/hidden with teleportation. Do NOT list your UI / near-far ray interactor or any turn objects here — only the teleport-specific ray objects.")]
        [SerializeField] private GameObject[] teleportRayInteractors;

        [Header("Startup")]
        [Tooltip("Whether teleportation should be enabled when this component starts.")]
        [SerializeField] private bool teleportationEnabledOnStart = true;

        [Header("Diagnostics")]
        [Tooltip("Log enable/disable calls and reference resolution to the Console.")]
        [SerializeField] private bool enableDiagnosticLogging = false;

        /// <summary>
        /// Records the last requested state even when no provider was found; it is false until
        /// Start applies the startup value.
        /// </summary>
        public bool IsTeleportationEnabled { get; private set; }

        private void Awake()
        {
            if (teleportationProvider == null)
            {
                // Only one provider is resolved; any others in the scene are left untouched by
                // this component.
                teleportationProvider = FindFirstObjectByType<TeleportationProvider>();
                if (teleportationProvider == null)
                {
                    Debug.LogWarning("[XRTeleportationToggle] No TeleportationProvider assigned and none found in the scene. Teleportation state cannot be enforced.", this);
                    // Without a provider, Start still runs and the ray objects are still toggled;
                    // only the provider gate is skipped.
                    return;
                }
                if (enableDiagnosticLogging)
                {
                    Debug.Log($"[XRTeleportationToggle] Auto-resolved TeleportationProvider on '{teleportationProvider.name}'.", this);
                }
            }
        }

        private void Start()
        {
            SetTeleportationEnabled(teleportationEnabledOnStart);
        }

        public void EnableTeleportation()
        {
            SetTeleportationEnabled(true);
        }

        public void DisableTeleportation()
        {
            SetTeleportationEnabled(false);
        }

        public void ToggleTeleportation()
        {
            // Inverts the stored flag rather than reading the provider, so it works when no
            // provider exists.
            SetTeleportationEnabled(!IsTeleportationEnabled);
        }

        public void SetTeleportationEnabled(bool enabled)
        {
            IsTeleportationEnabled = enabled;

            // Definitive gate: a disabled TeleportationProvider cannot fulfil teleport requests.
            if (teleportationProvider != null)
            {
                teleportationProvider.enabled = enabled;
            }

            // Optional: hide the teleport ray/arc object itself so nothing visually
            // implies you can still teleport while it's disabled.
            if (teleportRayInteractors != null)
            {
                for (int i = 0; i < teleportRayInteractors.Length; i++)
                {
                    if (teleportRayInteractors[i] != null)
                    {
                        // Null entries are skipped; reapplying the same value has no further
                        // effect, so repeated calls are harmless.
                        teleportRayInteractors[i].SetActive(enabled);
                    }
                }
            }

            if (enableDiagnosticLogging)
            {
                Debug.Log($"[XRTeleportationToggle] Teleportation {(enabled ? "ENABLED" : "DISABLED")} (turning and UI pointing untouched).", this);
            }
        }
    }
}
