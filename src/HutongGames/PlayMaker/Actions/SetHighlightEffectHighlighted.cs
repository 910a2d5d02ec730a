/*
 * Finds a HighlightEffect on the target GameObject when the state is entered and sets its
 * highlighted flag to the chosen value. Whether the component was found is reported through
 * foundEvent or notFoundEvent and optionally stored in storeFound, with a missing target counting
 * as not found. Every path finishes the action in the same call.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using HighlightPlus;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Highlight Plus")]
    public class SetHighlightEffectHighlighted : FsmStateAction
    {
        [RequiredField]
        public FsmOwnerDefault gameObject;
        public FsmBool highlighted;

        public FsmEvent foundEvent;
        public FsmEvent notFoundEvent;
        public FsmBool storeFound;

        public override void Reset()
        {
            gameObject = null;
            highlighted = true;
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

            HighlightEffect effect = go.GetComponent<HighlightEffect>();

            if (effect != null)
            {
                effect.highlighted = highlighted.Value;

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
            // storeFound is null after Reset, so it is written only when a variable has been
            // assigned.
            if (storeFound != null)
            {
                storeFound.Value = value;
            }
        }
    }
}
