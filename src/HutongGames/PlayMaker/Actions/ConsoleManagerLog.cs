/*
 * Passes the message string to ConsoleManager.Log when its PlayMaker state is entered, then
 * finishes the action in the same call.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Console Manager")]
    public class ConsoleManagerLog : FsmStateAction
    {
        [RequiredField]
        public FsmString message;

        public override void Reset()
        {
            message = "";
        }

        public override void OnEnter()
        {
            ConsoleManager.Log(message.Value);
            Finish();
        }
    }
}
