/*
 * Offers a two-value choice between Value and GameObject for Doozy PlayMaker actions.
 */
using UnityEngine;
using Doozy.Engine.UI;
using Doozy.Engine;
using HutongGames.PlayMaker;

namespace Doozy.PlayMaker.Actions
{
    public enum Target
    {
        Value,
        GameObject
    }
}
