/*
 * Offers a two-value choice between EaseType and AnimationCurve for Doozy PlayMaker actions.
 */
using UnityEngine;
using Doozy.Engine.UI;
using Doozy.Engine;
using HutongGames.PlayMaker;

namespace Doozy.PlayMaker.Actions
{
    public enum SelectedEase
    {
        EaseType,
        AnimationCurve
    }
}
