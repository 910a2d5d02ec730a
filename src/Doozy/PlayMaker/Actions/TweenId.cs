using UnityEngine;
using Doozy.Engine.UI;
using Doozy.Engine;
using HutongGames.PlayMaker;

namespace Doozy.PlayMaker.Actions
{
    /// <summary>
    /// None is 0, so a default-initialized field uses no tween Id.
    /// </summary>
    public enum TweenId
    {
        None, //don't use Id on the Tween
        UseString, //use the TweenID string on the Tween
        UseTag, //use the TweenID tag on the Tween
        UseGameObject //use the GameObject on the Tween
    }
}
