/*
 * Awake takes the PlayMakerFSM on this object when none is set. Receive then writes the matching
 * parameters into that FSM's variables and sends eventName. The FSM can therefore read the new
 * values as soon as it handles the event.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using Tooltip = UnityEngine.TooltipAttribute;

namespace Storybook
{
    /// <summary>
    /// The receiving end of an EventWithParameters for an FSM, the mirror of
    /// SendEventWithParametersProxy: wired to an event, Receive copies each parameter into the FSM
    /// variable whose name has the parameter's id (bool, float and string variables by type, an
    /// ObjectId value as its int id in an int variable) and then sends the FSM event.
    /// </summary>
    public class ReceiveEventWithParametersProxy : MonoBehaviour
    {
        [Tooltip("FSM that receives the event; the one on this object when not set")]
        public PlayMakerFSM targetFSM;

        [Tooltip("Event sent to the FSM once the parameters are written")]
        public string eventName = "EventWithParametersReceived";

        public void Receive(EventParameters parameters)
        {
            // With no FSM set and none found at Awake, nothing is written and no event is sent.
            if (targetFSM == null)
            {
                Debug.LogError("ReceiveEventWithParametersProxy: no target FSM on " + gameObject.name);
                return;
            }

            // Null parameters still send the event, so the FSM runs with its variables unchanged.
            if (parameters != null)
            {
                WriteVariables(parameters);
            }

            targetFSM.SendEvent(eventName);
        }

        private void Awake()
        {
            if (targetFSM == null)
            {
                targetFSM = GetComponent<PlayMakerFSM>();
            }
        }

        private void WriteVariables(EventParameters parameters)
        {
            // The lookup goes from each FSM variable to a parameter. A parameter with no
            // same-named variable of its type is ignored, and a variable with no parameter keeps
            // its value.
            NamedVariable[] variables = targetFSM.FsmVariables.GetAllNamedVariables();
            for (int i = 0; i < variables.Length; ++i)
            {
                NamedVariable variable = variables[i];
                // The name is turned into an id with Animator usage, so a parameter only matches
                // if its ObjectId was built with that usage.
                int variableId = ObjectId.StringToId(variable.Name, ObjectId.Usage.Animator);

                if (variable is FsmBool)
                {
                    // Find takes the first match, so when two parameters share an id the earlier
                    // one in the list is written.
                    EventBoolParameter parameter = parameters.boolParameterList.Find(p => p.parameterId.Id == variableId);
                    if (parameter != null)
                    {
                        ((FsmBool)variable).Value = parameter.value;
                    }
                }
                else if (variable is FsmFloat)
                {
                    EventFloatParameter parameter = parameters.floatParameterList.Find(p => p.parameterId.Id == variableId);
                    if (parameter != null)
                    {
                        ((FsmFloat)variable).Value = parameter.value;
                    }
                }
                else if (variable is FsmString)
                {
                    EventStringParameter parameter = parameters.stringParameterList.Find(p => p.parameterId.Id == variableId);
                    if (parameter != null)
                    {
                        ((FsmString)variable).Value = parameter.value;
                    }
                }
                else if (variable is FsmInt)
                {
                    // Int variables are only filled from ObjectId parameters; int-valued
                    // parameters of other kinds have no list here.
                    EventObjectIdParameter parameter = parameters.objectIdParameterList.Find(p => p.parameterId.Id == variableId);
                    if (parameter != null)
                    {
                        ((FsmInt)variable).Value = parameter.value.Id;
                    }
                }
            }
        }
    }
}
