/*
 * Defines serializable enums for gamepad buttons and sticks; explicit integer values keep each
 * member's number fixed, and a zero default selects ButtonNorth or LeftStick.
 */
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker {

    [System.Serializable]
    public enum GamepadButton {
        ButtonNorth = 0,
        ButtonEast = 1,
        ButtonWest = 2,
        ButtonSouth = 3,
        LeftTrigger = 4,
        RightTrigger = 5,
        LeftShoulder = 6,
        RightShoulder = 7,
        SelectButton = 8,
        StartButton = 9
    }

    [System.Serializable]
    public enum GamepadStick {
        LeftStick = 0,
        RightStick = 1,
        DPad = 2
    }

}
