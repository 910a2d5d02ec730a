using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.EventSystems;

namespace HighlightPlus {
    /// <summary>
    /// Unity saves these as integers, so Medium keeps 3 even though it sits between Fastest and
    /// High. Never compare levels by their numbers.
    /// </summary>
    public enum QualityLevel {
        Fastest = 0,
        High = 1,
        Highest = 2,
        Medium = 3,
    }

    public enum OutlineEdgeMode {
        Exterior = 0,
        Any = 1,
    }

    public enum Visibility {
        Normal = 0,
        AlwaysOnTop = 1,
        OnlyWhenOccluded = 2,
    }

    public enum SeeThroughSortingMode {
        Default = 0,
        SortByMaterialsRenderQueue = 1,
        SortByMaterialsRenderQueueInverted = 2,
    }

    public enum MaskMode {
        Stencil = 0,
        IgnoreMask = 1,
        StencilAndCutout = 2,
        CutoutOnly = 3,
    }

    /// <summary>
    /// Flags lets the members combine bitwise, so any new member needs an unused power of two. A
    /// value of zero selects neither source.
    /// </summary>
    [Flags]
    public enum RayCastSource {
        MousePosition = 1,
        CameraDirection = 2,
    }

    /// <summary>
    /// Controls how the target where the efects are applied are computed
    /// </summary>
    public enum TargetOptions {
        Children = 0, // renderer on this GameObject and children (if there's any)
        OnlyThisObject = 1, // renderer on this GameObject only
        RootToChildren = 2, // renderer in all descendants of all root objects
        LayerInScene = 3, // highlight any object in the same layer as this
        LayerInChildren = 4,
        Scripting = 5, // target meshes through scripting (HighlightEffect.effectGroup.targetRenderers)
    }


    /// <summary>
    /// Saved settings hold these integers, so Always must stay 10 and any new member needs an
    /// unused value.
    /// </summary>
    public enum OverlayMode {
        WhenHighlighted = 0,
        Always = 10,
    }

    public enum OverlayPattern {
        None = 0,
        Polkadots = 1,
        Grid = 2,
        StaggeredLines = 3,
        ZigZag = 4,
    }

    /// <summary>
    /// Specifies how the target FX will be visualized
    /// </summary>
    public enum TargetFXStyle {
        Texture = 0,
        Frame = 10,
        InwardCorners = 20,
        Cross = 30,
    }

    public enum OccluderMode {
        BlocksSeeThrough = 0,
        TriggersSeeThrough = 1
    }

    public enum SeeThroughMode {
        WhenHighlighted = 0,
        AlwaysWhenOccluded = 1,
        Never = 2
    }

    public enum TextureUVSpace {
        Triplanar = 0,
        ObjectSpace = 1,
        ScreenSpace = 2
    }

    public enum TriggerMode {
        ColliderEventsOnlyOnThisObject = 0,
        RaycastOnThisObjectAndChildren = 1,
        Volume = 2
    }

    public enum NormalsOption {
        Smooth = 0,
        PreserveOriginal = 1,
        Reorient = 2
    }

    public delegate void OnObjectClickEvent(GameObject obj, Vector3 position, Vector3 normal);
    /// <summary>
    /// Handlers can change center, rotation and scale in place, and those writes reach the caller
    /// through ref.
    /// </summary>
    public delegate void OnAnimateEvent(ref Vector3 center, ref Quaternion rotation, ref Vector3 scale, float t);
    public delegate bool OnObjectSelectionEvent(GameObject obj);
    public delegate bool OnObjectHighlightEvent(GameObject obj);
    public delegate bool OnObjectHighlightStateEvent(GameObject obj, bool state);
    public delegate bool OnRendererHighlightEvent(Renderer renderer);

    public struct MeshData {
        public Renderer renderer;
        public int subMeshCount;
    }

}
