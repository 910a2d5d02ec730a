/*
 * Defines the option enums for tweens: their direction, how the start or target position,
 * rotation, scale, UI position and plain value are chosen, rotation interpolation, and loop type.
 */
namespace HutongGames.PlayMaker.TweenEnums {

    /// <summary>
    /// Every enum here gives its first member the value 0, so a field of any of these types left at
    /// its default selects that first member, for example To, CurrentPosition or None.
    /// </summary>
    public enum TweenDirection {
        To = 0,
        From = 1
    }

    public enum PositionOptions {
        CurrentPosition = 0,
        WorldPosition = 1,
        LocalPosition = 2,
        WorldOffset = 3,
        LocalOffset = 4,
        TargetGameObject = 5
    }

    public enum RotationOptions {
        CurrentRotation = 0,
        WorldRotation = 1,
        LocalRotation = 2,
        WorldOffsetRotation = 3,
        LocalOffsetRotation = 4,
        MatchGameObjectRotation = 5
    }

    public enum ScaleOptions {
        CurrentScale = 0,
        LocalScale = 1,
        MultiplyScale = 2,
        AddToScale = 3,
        MatchGameObject = 4
    }

    public enum TargetValueOptions {
        CurrentValue = 0,
        Offset = 1,
        Value = 2
    }

    public enum UiPositionOptions {
        CurrentPosition = 0,
        Position = 1,
        Offset = 2,
        OffscreenTop = 3,
        OffscreenBottom = 4,
        OffscreenLeft = 5,
        OffscreenRight = 6,
        TargetGameObject = 7
    }

    public enum RotationInterpolation {
        Spherical = 0,
        Linear = 1
    }

    public enum LoopType {
        None = 0,
        Loop = 1,
        PingPong = 2
    }

}
