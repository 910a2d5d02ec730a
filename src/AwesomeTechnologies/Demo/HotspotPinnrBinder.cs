using System.Collections.Generic;
using Calcatz.Pinnr;
using UnityEngine;

namespace AwesomeTechnologies.Demo
{
    /// <summary>
    /// Ties Pinnr navigation markers to hotspot availability.
    ///
    /// WHAT IT DOES
    ///   Each marker in Elements is bound, in sibling order, to the active hotspots under
    ///   HotspotsParent (or ExtendedFlycam.HotspotsParent when that is empty). A marker that has a
    ///   hotspot gets it as its WorldSpaceTarget and eases in (alpha and/or scale). A marker without
    ///   a hotspot eases out and, if DeactivateWhenHidden is set, is switched off with
    ///   SetActive(false) once it is fully hidden. While the camera travels between hotspots all
    ///   markers ease out when HideDuringMovement is set.
    ///
    /// HOW TO USE
    ///   Add this component to a GameObject in the scene and assign the PinnrElementUGUI markers in
    ///   Elements, in display order (e.g. [previous, next]). Elements[0] follows the first active
    ///   hotspot, Elements[1] the second, and so on. Runs in LateUpdate, so it overrides Pinnr
    ///   without needing Pinnr's private marker list.
    ///
    ///   Leave the PinnrElementUGUI "World Space Target" slot empty; this component fills it at
    ///   runtime. If there are more markers than active hotspots the extra markers ease out.
    /// </summary>
    public class HotspotPinnrBinder : MonoBehaviour
    {
        /// <summary>
        /// Flycam supplies the fallback hotspots parent and the travel state that
        /// HideDuringMovement checks.
        /// </summary>
        [Header("References")]
        public ExtendedFlycam Flycam;

        [Tooltip("Parent of the hotspots. If empty, ExtendedFlycam.HotspotsParent is used at runtime.")]
        public Transform HotspotsParent;

        [Header("UI Markers")]
        [Tooltip("One marker per visible hotspot (usually two). Assigned to the active hotspots in sibling order, so marker 0 -> first active hotspot, marker 1 -> second, etc.")]
        public List<PinnrElementUGUI> Elements = new List<PinnrElementUGUI>();

        [Header("Placement")]
        [Tooltip("Hide all markers while the camera is travelling between hotspots.")]
        public bool HideDuringMovement = true;

        [Header("Ease In / Out")]
        public float EaseInDuration = 0.25f;
        public float EaseOutDuration = 0.18f;
        public AnimationCurve EaseCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
        public bool UseUnscaledTime = true;

        [Header("What To Ease")]
        public bool EaseAlpha = true;
        public bool EaseScale = true;
        [Tooltip("Pinnr controls the marker ROOT's scale, so the scale pop is applied to the marker's first child instead. " +
                 "Keep your graphic on a child for this to show. If off (or the marker has no children) the root is scaled, which only " +
                 "sticks on screen-space canvases without proximity scaling.")]
        public bool ScaleFirstChild = true;
        [Tooltip("Deactivate a marker GameObject once it has fully eased out. Keeps invisible markers from blocking UI raycasts and stops them following anything.")]
        public bool DeactivateWhenHidden = true;

        /// <summary>
        /// Built by Rebuild from the non-null entries of Elements, so a null entry shifts every
        /// later marker one hotspot earlier.
        /// </summary>
        readonly List<MarkerState> _states = new List<MarkerState>();
        readonly List<Transform> _activeHotspots = new List<Transform>();

        class MarkerState
        {
            public PinnrElementUGUI element;
            public CanvasGroup canvasGroup;
            public Transform scaleTarget;
            /// <summary>
            /// Runs from 0 (hidden) to 1 (shown). It moves linearly and is shaped by EaseCurve only
            /// when applied.
            /// </summary>
            public float progress;
            public Vector3 scaleBase = Vector3.one;
        }

        void Awake()
        {
            Rebuild();
        }

        /// <summary>
        /// Re-captures every marker's base scale and hides all markers. Call this (or just rely on
        /// Awake) after editing scales on the markers so the animation pops from the markers'
        /// current scale instead of a stale snapshot.
        /// </summary>
        public void Rebuild()
        {
            _states.Clear();
            for (int i = 0; i < Elements.Count; i++)
            {
                PinnrElementUGUI element = Elements[i];
                if (element == null)
                {
                    continue;
                }

                MarkerState state = new MarkerState { element = element };
                state.canvasGroup = element.GetComponent<CanvasGroup>();
                if (state.canvasGroup == null && EaseAlpha)
                {
                    state.canvasGroup = element.gameObject.AddComponent<CanvasGroup>();
                }
                // Pinnr drives the root's scale, so the pop goes on the first child when there is
                // one.
                state.scaleTarget = ScaleFirstChild && element.transform.childCount > 0 ? element.transform.GetChild(0) : element.transform;
                // The current scale is taken as full size, so call Rebuild only while the markers
                // sit at their full scale.
                state.scaleBase = state.scaleTarget.localScale;
                state.progress = 0f;

                // Every marker starts hidden and eases in only once a hotspot is assigned to it.
                ApplyVisual(state, 0f);

                if (DeactivateWhenHidden)
                {
                    element.gameObject.SetActive(false);
                }

                _states.Add(state);
            }
        }

        // Runs after PinnrElementUGUI.Update() each frame, so these assignments are the final word.
        void LateUpdate()
        {
            if (_states.Count == 0)
            {
                return;
            }

            CollectActiveHotspots();

            float delta = UseUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;

            for (int i = 0; i < _states.Count; i++)
            {
                MarkerState state = _states[i];
                // Markers beyond the number of active hotspots get null and ease out.
                Transform hotspot = i < _activeHotspots.Count ? _activeHotspots[i] : null;
                bool hasHotspot = hotspot != null;

                if (hasHotspot)
                {
                    if (DeactivateWhenHidden && !state.element.gameObject.activeSelf)
                    {
                        state.element.gameObject.SetActive(true);
                    }
                    // Assigned every frame while a hotspot exists. Without one, the last target is
                    // kept, so a fading marker stays on its old hotspot.
                    state.element.worldSpaceTargetObject = hotspot;
                }

                float target = hasHotspot ? 1f : 0f;
                // Progress advances at 1/duration per second. With EaseInDuration 0.25 that is 4
                // per second, so a full fade-in takes 0.25 s.
                float duration = target > state.progress ? EaseInDuration : EaseOutDuration;
                // A zero or negative duration snaps straight to the target, which also avoids
                // dividing by zero.
                state.progress = duration <= 0f ? target : Mathf.MoveTowards(state.progress, target, delta / duration);

                float eased = EaseCurve.Evaluate(state.progress);
                ApplyVisual(state, eased);

                // This tests the linear progress rather than the curved value, so the marker turns
                // off only once fully eased out.
                if (!hasHotspot && state.progress <= 0f && DeactivateWhenHidden && state.element.gameObject.activeSelf)
                {
                    state.element.gameObject.SetActive(false);
                }
            }
        }

        void ApplyVisual(MarkerState state, float eased)
        {
            if (EaseAlpha && state.canvasGroup != null)
            {
                state.canvasGroup.alpha = eased;
                // The marker takes input only when it is effectively fully shown, never while
                // fading.
                bool interactive = eased > 0.999f;
                state.canvasGroup.interactable = interactive;
                state.canvasGroup.blocksRaycasts = interactive;
            }

            if (EaseScale && state.scaleTarget != null)
            {
                Vector3 baseScale = state.scaleBase;
                // Only x and y are scaled. Z keeps its base value, so the flat UI never collapses
                // in depth.
                state.scaleTarget.localScale = new Vector3(baseScale.x * eased, baseScale.y * eased, baseScale.z);
            }
        }

        void CollectActiveHotspots()
        {
            _activeHotspots.Clear();

            Transform hotspotsParent = HotspotsParent != null ? HotspotsParent : Flycam != null ? Flycam.HotspotsParent : null;
            if (hotspotsParent == null)
            {
                return;
            }

            // An empty list during travel makes every marker ease out.
            if (HideDuringMovement && Flycam != null && Flycam.IsMovingToHotspot())
            {
                return;
            }

            for (int i = 0; i < hotspotsParent.childCount; i++)
            {
                Transform candidate = hotspotsParent.GetChild(i);
                // Only the child's own active flag is checked. Sibling order decides which marker
                // follows it.
                if (candidate != null && candidate.gameObject.activeSelf)
                {
                    _activeHotspots.Add(candidate);
                }
            }
        }
    }
}
