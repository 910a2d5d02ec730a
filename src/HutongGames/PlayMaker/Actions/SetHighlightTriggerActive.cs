/*
 * Finds a HighlightTrigger on the target GameObject when the state is entered and enables or
 * disables that component to match the active value. Whether the component was found is reported
 * through foundEvent or notFoundEvent and optionally stored in storeFound, with a missing target
 * counting as not found. Every path finishes the action in the same call.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using HighlightPlus;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Highlight Plus")]
    public class SetHighlightTriggerActive : FsmStateAction
    {
        [RequiredField]
        public FsmOwnerDefault gameObject;
        public FsmBool active;

        public FsmEvent foundEvent;
        public FsmEvent notFoundEvent;
        public FsmBool storeFound;

        public override void Reset()
        {
            gameObject = null;
            active = true;
            foundEvent = null;
            notFoundEvent = null;
            storeFound = null;
        }

        public override void OnEnter()
        {
            GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);

            if (go == null)
            {
                SetFound(false);
                Fsm.Event(notFoundEvent);
                Finish();
                return;
            }

            HighlightTrigger trigger = go.GetComponent<HighlightTrigger>();

            if (trigger != null)
            {
                // Only the component's enabled flag changes; the GameObject itself stays as it
                // was.
                trigger.enabled = active.Value;

                SetFound(true);
                Fsm.Event(foundEvent);
            }
            else
            {
                SetFound(false);
                Fsm.Event(notFoundEvent);
            }

            Finish();
        }

        void SetFound(bool value)
        {
            if (storeFound != null)
            {
                storeFound.Value = value;
            }
        }
    }
}
