/*
 * Makes a UnityEvent with an EventParameters argument serializable, so it can be set in the
 * inspector.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Storybook
{
    [Serializable]
    public class EventWithParameters : UnityEvent<EventParameters> { };
}
