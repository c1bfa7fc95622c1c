/*
 * Flips a GameObject's x scale so it faces a target along the horizontal axis, either once on
 * entry or every frame. DoLookAt resolves the owner and picks a target point from the target
 * object, the target position, or both combined. It then sets localScale.x to the size of the
 * current x scale, with a sign chosen by which side the target is on and by positiveScaleOnRight.
 * The y and z scale are left as they are.
 */
using System;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("PrileRel/Transform")]
    [Tooltip("Scales a 2d Game Object so its forward vector points at a 2d position.")]
    
    public class ScaleLookAt2d : FsmStateAction
    {
        [RequiredField]
        [Tooltip("The GameObject to scale.")]
        public FsmOwnerDefault gameObject;

        [Tooltip("A target GameObject to look at. Or use a world Target Position below.")]
        public FsmGameObject targetObject;

        [Tooltip("A world position to look at. Otherwise used as a local offset from the Target Object.")]
        public FsmVector3 targetPosition;

        [Tooltip("The position 2d to Look At.")]
        public FsmBool positiveScaleOnRight;

        [Tooltip("Repeat every frame.")]
        public bool everyFrame = true;

        [TitleAttribute("Draw Debug Line")]
        [Tooltip("Draw a debug line from the GameObject to the Target.")]
        public FsmBool debug;

        [Tooltip("Color to use for the debug line.")]
        public FsmColor debugLineColor;
		
		/// <summary>
		/// Both fields are rewritten on each DoLookAt pass before they are read.
		/// </summary>
		GameObject m_goTarget;
		Vector3 m_targetPos;       

        public override void Reset()
        {
            gameObject = null;
            targetObject = null;
            targetPosition = null;
            positiveScaleOnRight = true;
            debug = false;
            debugLineColor = Color.green;
            everyFrame = true;
        }

        public override void OnEnter()
        {
            DoLookAt();

            if (!everyFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            DoLookAt();
        }

        void DoLookAt()
        {
            var go = Fsm.GetOwnerDefaultTarget(gameObject);
            if (go == null)
            {
                return;
            }

            m_goTarget = targetObject.Value;
            // With neither a target object nor a target position there is nothing to face, so the
            // scale is left untouched.
            if (m_goTarget == null && targetPosition.IsNone)
            {
                return;
            }

            // if we have a game object, look at it and offset by position
            if (m_goTarget != null)
            {
				// With both set, targetPosition is read as a local offset in the target object's
				// space rather than as a world point.
				m_targetPos = targetPosition.IsNone 
					? m_goTarget.transform.position 
					: m_goTarget.transform.TransformPoint(targetPosition.Value);
            }
            // otherwise look at the world position
            else
            {
                m_targetPos = targetPosition.Value;
            }

			// Positive when the target is left of the object. Example: object x 2 and target x 5
			// give -3; with positiveScaleOnRight true, oppositeSide is -1, so scale.x becomes
			// abs(scale.x) * -1 * -1, which is positive. Mathf.Sign returns 1 for 0, so a target
			// at the same x is treated as being on the left.
			var playerDirX = go.transform.position.x - m_targetPos.x;
		    Vector3 scaleTemp = go.transform.localScale; //vector used to store temporary new scale
			float oppositeSide = positiveScaleOnRight.Value ? -1 : 1;
			scaleTemp.x = Mathf.Abs(scaleTemp.x) * Mathf.Sign(playerDirX) * oppositeSide; //give the absolute value of actual scale and applies the "current facing" sign
		    go.transform.localScale = scaleTemp;
            if (debug.Value)
            {
                // Only the target's z is flattened to 0; the line starts at the object's full 3D
                // position.
                var lookAtPos2d = new Vector3(m_targetPos.x, m_targetPos.y, 0);
                Debug.DrawLine(go.transform.position, lookAtPos2d, debugLineColor.Value);
            }
        }
    }
}
