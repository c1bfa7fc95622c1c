/*
 * Copies four pairs of parallel id/value arrays (bool, float, string and ObjectId) into the
 * parameters object of a SendEventWithParametersProxy, then calls that proxy's Invoke. This
 * happens on state entry, on every update, on exit, or any mix of these, as set by the three
 * flags. OnEnter resolves the proxy once and caches it. DoSendEventWithParameters runs
 * SetParameters before Invoke, so the proxy sees the values written in the same call. Each typed
 * setter reuses one shared ObjectId and re-points it for each entry rather than building a new
 * one.
 */
using System;
using UnityEngine;
using HutongGames.PlayMaker;
using Storybook;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("PrileRel/Events")]
    [Tooltip("Add Tooltip")]
	public class SendEventWithParameters : FsmStateAction
	{ 
		[RequiredField]
        [CheckForComponent(typeof(SendEventWithParametersProxy))]
		[Tooltip("The GameObject with the SendEventWithParametersProxy component.")]
		public FsmOwnerDefault senderProxy;        
		
		[UIHint(UIHint.FsmBool)]
		public FsmBool sendOnEnter;
		
		[UIHint(UIHint.FsmBool)]
		public FsmBool sendOnUpdate;
		
		[UIHint(UIHint.FsmBool)]
		public FsmBool sendOnExit;

		/// <summary>
		/// Each *Id array names the parameters and pairs index by index with the value array below
		/// it. Both arrays must have the same length, or that whole type is skipped.
		/// </summary>
		[ArrayEditor(VariableType.String, "", 0, 0, 65536)]
		public FsmArray boolArrayId;
		[ArrayEditor(VariableType.Bool, "", 0, 0, 65536)]
		public FsmArray boolArray;
        
        [ArrayEditor(VariableType.String, "", 0, 0, 65536)]
		public FsmArray floatArrayId;
		[ArrayEditor(VariableType.Float, "", 0, 0, 65536)]
		public FsmArray floatArray;
        
        [ArrayEditor(VariableType.String, "", 0, 0, 65536)]
		public FsmArray stringArrayId;
		[ArrayEditor(VariableType.String, "", 0, 0, 65536)]
		public FsmArray stringArray;
	
		[ArrayEditor(VariableType.String, "", 0, 0, 65536)]
		public FsmArray objectIdArrayId;
		/// <summary>
		/// Holds the ObjectId values as strings; each entry is sent through m_paramValueId.
		/// </summary>
		[ArrayEditor(VariableType.String, "", 0, 0, 65536)]
		public FsmArray objectIdArray;


        /// <summary>
        /// Set in OnEnter; while it is null every send does nothing.
        /// </summary>
        private SendEventWithParametersProxy m_sendEventWithParametersProxy;
        /// <summary>
        /// Scratch ids reused for every entry; SetId overwrites their starting strings before any
        /// use.
        /// </summary>
        private ObjectId m_paramId = new ObjectId("Param Id", ObjectId.Usage.Animator);
        private ObjectId m_paramValueId = new ObjectId("Param Value Id", ObjectId.Usage.Animator);
		
		public override void Reset()
		{
			senderProxy = null;
            m_sendEventWithParametersProxy = null;
		}
		
		public override void OnEnter()
		{
			base.OnEnter();

			// UseOwner takes the FSM's own GameObject; any other option reads the GameObject
			// variable.
			GameObject go = senderProxy.OwnerOption == OwnerDefaultOption.UseOwner ? Owner : senderProxy.GameObject.Value;
            m_sendEventWithParametersProxy = go.GetComponent<SendEventWithParametersProxy>();
            
            if (sendOnEnter.Value)
                DoSendEventWithParameters();
			
			// Without sendOnUpdate the action finishes right after entry, and no per-frame sends
			// follow.
			if (!sendOnUpdate.Value)
            {
                Finish();
            }
		}
		
		public override void OnUpdate ()
		{
			base.OnUpdate();
			
			if (sendOnUpdate.Value)
            {
                DoSendEventWithParameters();
            }
		}
		
		public override void OnExit()
		{
			base.OnExit();

			if (sendOnExit.Value)
            {
                DoSendEventWithParameters();
            }
		}
        
        void DoSendEventWithParameters()
        {
            if(m_sendEventWithParametersProxy != null)
            {
                SetParameters();
                m_sendEventWithParametersProxy.Invoke();
            }
        }

        void SetParameters()
        {
            if(m_sendEventWithParametersProxy != null)
            {
                // Groups are written in a fixed order: bool, float, string, ObjectId. A length
                // mismatch in one group skips only that group.
                EventParameters sysParams = m_sendEventWithParametersProxy.parameters;

                SetBoolParameters( boolArrayId, boolArray, sysParams );
                SetFloatParameters( floatArrayId, floatArray, sysParams );
                SetStringParameters( stringArrayId, stringArray, sysParams );
                SetObjectIdParameters( objectIdArrayId, objectIdArray, sysParams );
            }
        }

        void SetBoolParameters( FsmArray arrayId, FsmArray arrayValue, EventParameters parameter)
        {
            // Example: two ids and three values log the error and write no bool parameter at all,
            // rather than pairing the first two.
            if( arrayId.Length != arrayValue.Length )
            {
                Debug.LogError("SendEventWithParameters: mismatch between arrayId and arrayValue in FSM "+Fsm.Name );
                return;
            }
            for( int i = 0; i< arrayId.Length; ++i)
            {
                m_paramId.SetId( arrayId.stringValues[i] );
                // The cast expects the value array to hold boxed bools; m_paramId is re-pointed to
                // the next id string before each call.
                parameter.SetBoolParameter(m_paramId, (bool)arrayValue.Values[i] );
            }
        }

        void SetFloatParameters( FsmArray arrayId, FsmArray arrayValue, EventParameters parameter)
        {
            if( arrayId.Length != arrayValue.Length )
            {
                Debug.LogError("SendEventWithParameters: mismatch between arrayId and arrayValue in FSM "+Fsm.Name );
                return;
            }
            for( int i = 0; i< arrayId.Length; ++i)
            {
                m_paramId.SetId( arrayId.stringValues[i] );
                parameter.SetFloatParameter(m_paramId, (float)arrayValue.Values[i] );
            }
        }

        void SetStringParameters( FsmArray arrayId, FsmArray arrayValue, EventParameters parameter)
        {
            if( arrayId.Length != arrayValue.Length )
            {
                Debug.LogError("SendEventWithParameters: mismatch between arrayId and arrayValue in FSM "+Fsm.Name );
                return;
            }
            for( int i = 0; i< arrayId.Length; ++i)
            {
                m_paramId.SetId( arrayId.stringValues[i] );
                parameter.SetStringParameter(m_paramId, arrayValue.stringValues[i] );
            }
        }

        void SetObjectIdParameters( FsmArray arrayId, FsmArray arrayValue, EventParameters parameter)
        {
            if( arrayId.Length != arrayValue.Length )
            {
                Debug.LogError("SendEventWithParameters: mismatch between arrayId and arrayValue in FSM "+Fsm.Name );
                return;
            }
            for( int i = 0; i< arrayId.Length; ++i)
            {
                m_paramId.SetId( arrayId.stringValues[i] );
                // Both the name and the value go through the shared scratch ids, each re-pointed
                // for every index.
                m_paramValueId.SetId( arrayValue.stringValues[i] );
                parameter.SetObjectIdParameter(m_paramId, m_paramValueId );
            }
        }
	}
}
