/*
 * Turns off the children of a target GameObject with SetActive(false) as a PlayMaker action.
 * OnEnter runs DoDeactivate once and finishes unless everyFrame is set, in which case OnUpdate
 * repeats the same work every frame. DoDeactivate resolves the owner-default target and either
 * walks its direct children or every descendant found through GetComponentsInChildren, including
 * inactive ones.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.GameObject)]
    [Tooltip("Deactivates the children of a GameObject (SetActive false). Direct children by default, or every descendant.")]
    public class DeactivateChildren : FsmStateAction
    {
        [RequiredField]
        [Tooltip("The GameObject whose children will be deactivated.")]
        public FsmOwnerDefault gameObject;

        [Tooltip("Deactivate only the DIRECT children. Turn OFF to deactivate every descendant (deep). Note: deactivating a direct child already hides everything under it in the hierarchy.")]
        public FsmBool directChildrenOnly;

        [Tooltip("Repeat every frame. Usually OFF — this is a one-shot action that runs once on enter.")]
        public bool everyFrame;

        public override void Reset()
        {
            gameObject = null;
            directChildrenOnly = true;
            everyFrame = false;
        }

        public override void OnEnter()
        {
            DoDeactivate();

            if (!everyFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            DoDeactivate();
        }

        void DoDeactivate()
        {
            GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
            // With no resolved target nothing happens, and in everyFrame mode this check simply
            // repeats each frame.
            if (go == null) return;

            Transform t = go.transform;

            // A directChildrenOnly left as None counts as true, so the shallow path is the
            // default.
            if (directChildrenOnly.IsNone || directChildrenOnly.Value)
            {
                for (int i = 0; i < t.childCount; i++)
                {
                    t.GetChild(i).gameObject.SetActive(false);
                }
            }
            else
            {
                // Deep: every descendant, skipping self.
                Transform[] all = go.GetComponentsInChildren<Transform>(true);
                for (int i = 0; i < all.Length; i++)
                {
                    // GetComponentsInChildren also returns the target's own Transform, so it is
                    // skipped here to keep the target itself active.
                    if (all[i] == t) continue;
                    all[i].gameObject.SetActive(false);
                }
            }
        }
    }
}
