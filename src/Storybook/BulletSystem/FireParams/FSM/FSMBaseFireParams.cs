/*
 * Base for PlayMaker-facing fire settings that turn FSM variables into a BaseFireParams for the
 * bullet system. Subclasses override GetWrappedProperty to return their own cached params object.
 * They also override FillWrapped, calling this version first and then casting the result to copy
 * their type-specific values. The origin and the target can each come from a GameObject or, when
 * none is set, from a position and a rotation.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace Storybook.BulletSystem.FireParams.FSM
{
    [System.Serializable]
    public class FSMBaseFireParams
    {
        [UIHint(UIHint.Variable)]
        [Note("The Origin GameObject")]
        public FsmGameObject origin;

        [UIHint(UIHint.Variable)]
        [Note("The Target GameObject")]
        public FsmGameObject target;

        [Note("If origin game object is not specified then originPosition will be used")]
        public FsmVector3 originPosition;
        [Note("If origin game object is not specified then originRotation will be used")]
        public FsmFloat originRotation;

        [Note("If target game object is not specified then targetPosition will be used")]
        public FsmVector3 targetPosition;
        [Note("If target game object is not specified then targetRotation will be used")]
        public FsmFloat targetRotation;

        public FsmBool immediateRespawn;
        /// <summary>
        /// Starts at -1 through PlayMaker's implicit float conversion.
        /// </summary>
        public FsmFloat alignToTargetDuration = -1f;

        [Note("If true the target angle is computed in function of the spawning direction")]
        public FsmBool useDirectionAsTargetRotation = true;

        [Note("If true the X scale is computed in function of the spawning direction")]
        public FsmBool useDirectionAsTargetXScale = false;

        [Note("If true and the useDirectionAsTargetXScale is on, the x scale will be positive towards left and negative towards right")]
        public FsmBool invertXScaleForDirection = false;

        /// <summary>
        /// GetWrappedProperty must return a non-null object here, because its fields are written
        /// straight away and the base version returns null.
        /// </summary>
        public virtual BaseFireParams FillWrapped()
        {
            BaseFireParams result = GetWrappedProperty();
            result.immediateRespawn = immediateRespawn.Value;
            result.alignToTargetDuration = alignToTargetDuration.Value;
            result.useDirectionAsTargetRotation = useDirectionAsTargetRotation.Value;
            result.useDirectionAsTargetXScale = useDirectionAsTargetXScale.Value;
            result.invertXScaleForDirection = invertXScaleForDirection.Value;

            // A set origin object wins: its transform is used and the fallback position and
            // rotation are left untouched. Because the result object is reused, a transform
            // written by an earlier call is not cleared when the origin object is later empty.
            if (origin.Value != null)
            {
                result.originTransform = origin.Value.transform;
            }
            else
            {
                result.OriginPosition = originPosition.Value;
                result.OriginRotation = originRotation.Value;
            }

            // The target follows the same rule as the origin.
            if (target.Value != null)
            {
                result.targetTransform = target.Value.transform;
            }
            else
            {
                result.TargetPosition = targetPosition.Value;
                result.TargetRotation = targetRotation.Value;
            }

            return result;
        }

        protected virtual BaseFireParams GetWrappedProperty()
        {
            return null;
        }

        /// <summary>
        /// Nulls every variable reference and restores the three direction flags to their declared
        /// values, while alignToTargetDuration becomes null rather than -1.
        /// </summary>
        public virtual void Reset()
        {
            origin = null;

            target = null;

            originPosition = null;
            originRotation = null;

            targetPosition = null;
            targetRotation = null;

            immediateRespawn = null;

            alignToTargetDuration = null;
            useDirectionAsTargetRotation = true;
            useDirectionAsTargetXScale = false;
            invertXScaleForDirection = false;
        }
    }
}
