/*
 * Disables every enabled MeshCollider in the target GameObject's hierarchy when its PlayMaker
 * state is entered, then finishes in the same call. The target's own colliders are skipped unless
 * includeTarget is set, and the number of colliders actually switched off can be written to
 * disabledCount.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.GameObject)]
    [Tooltip("Disables every Mesh Collider found beneath the specified GameObject.")]
    public class DisableMeshCollidersInChildren : FsmStateAction
    {
        [RequiredField]
        [Tooltip("The GameObject whose children will be searched. Use Owner to search beneath the FSM GameObject.")]
        public FsmOwnerDefault gameObject;

        [Tooltip("Also search children that are currently inactive.")]
        public FsmBool includeInactive;

        [Tooltip("Also disable Mesh Colliders attached directly to the specified GameObject.")]
        public FsmBool includeTarget;

        [UIHint(UIHint.Variable)]
        [Tooltip("Optionally store the number of Mesh Colliders that were disabled.")]
        public FsmInt disabledCount;

        public override void Reset()
        {
            gameObject = null;
            includeInactive = true;
            includeTarget = false;
            disabledCount = null;
        }

        public override void OnEnter()
        {
            GameObject targetObject = Fsm.GetOwnerDefaultTarget(gameObject);

            if (targetObject == null)
            {
                LogError("Disable Mesh Colliders In Children: No GameObject specified.");
                Finish();
                return;
            }

            // GetComponentsInChildren also returns colliders on the target itself, which is why
            // includeTarget is checked below; includeInactive decides whether inactive descendants
            // are searched.
            MeshCollider[] colliders = targetObject.GetComponentsInChildren<MeshCollider>(includeInactive.Value);

            int disabled = 0;

            foreach (MeshCollider meshCollider in colliders)
            {
                if (meshCollider == null) continue;

                if (!includeTarget.Value && meshCollider.gameObject == targetObject)
                {
                    continue;
                }

                // Only colliders that were enabled are counted, so already-disabled colliders
                // leave the count unchanged and a second run reports 0.
                if (meshCollider.enabled)
                {
                    meshCollider.enabled = false;
                    disabled++;
                }
            }

            // The count is written only when a variable is assigned to disabledCount.
            if (!disabledCount.IsNone)
            {
                disabledCount.Value = disabled;
            }

            Finish();
        }
    }
}
