// Stand-in for FMOD's Unity integration (FMOD is absent): the runtime manager's lookups, the 3D conversion helper, the emitter game events and the event-path attribute.
using System.Collections.Generic;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    /// <summary>The game events a component can play or stop a sound on; None (the default) is none.</summary>
    public enum EmitterGameEvent
    {
        None,
        ObjectStart,
        ObjectEnable,
        ObjectDisable,
        TriggerEnter2D,
        TriggerExit2D,
        CollisionEnter2D,
        CollisionExit2D,
    }

    /// <summary>Marks a string field as holding an FMOD event path.</summary>
    public class EventRef : PropertyAttribute
    {
    }

    public static class RuntimeManager
    {
        private static readonly Dictionary<string, EventModel> s_events = new Dictionary<string, EventModel>();
        private static readonly Dictionary<string, BusState> s_buses = new Dictionary<string, BusState>();

        /// <summary>
        /// The host's part of the banks: defines (or redefines) an event with its 3D flag, its
        /// length (0: plays until stopped) and its parameters (their index is their place here).
        /// </summary>
        public static EventDescription DefineEvent(string path, bool is3D, int lengthMilliseconds, params PARAMETER_DESCRIPTION[] parameters)
        {
            EventModel model = new EventModel();
            model.path = path;
            model.is3D = is3D;
            model.lengthMilliseconds = lengthMilliseconds;
            model.parameters = parameters == null ? new PARAMETER_DESCRIPTION[0] : (PARAMETER_DESCRIPTION[])parameters.Clone();
            for (int i = 0; i < model.parameters.Length; i++)
            {
                model.parameters[i].index = i;
            }
            s_events[path] = model;
            return new EventDescription(model);
        }

        /// <summary>The event at this path (or guid string); an event the host did not define is a plain 2D one with no parameters that plays until stopped. An empty path gives an invalid description.</summary>
        public static EventDescription GetEventDescription(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return new EventDescription();
            }
            EventModel model;
            if (!s_events.TryGetValue(path, out model))
            {
                model = new EventModel();
                model.path = path;
                s_events[path] = model;
            }
            return new EventDescription(model);
        }

        /// <summary>The bus at this path; the same path always gives the same bus. An empty path gives an invalid bus.</summary>
        public static Bus GetBus(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return new Bus();
            }
            BusState state;
            if (!s_buses.TryGetValue(path, out state))
            {
                state = new BusState();
                state.path = path;
                s_buses[path] = state;
            }
            return new Bus(state);
        }
    }

    public static class RuntimeUtils
    {
        public static FMOD.ATTRIBUTES_3D To3DAttributes(Transform transform)
        {
            FMOD.ATTRIBUTES_3D attributes = new FMOD.ATTRIBUTES_3D();
            attributes.position = ToFMODVector(transform.position);
            attributes.forward = ToFMODVector(transform.forward);
            attributes.up = ToFMODVector(transform.up);
            return attributes;
        }

        /// <summary>Loads the native libraries in order on platforms that need it; there are none here, so nothing is done.</summary>
        public static void EnforceLibraryOrder()
        {
        }

        private static FMOD.VECTOR ToFMODVector(Vector3 vector)
        {
            FMOD.VECTOR result = new FMOD.VECTOR();
            result.x = vector.x;
            result.y = vector.y;
            result.z = vector.z;
            return result;
        }
    }
}
