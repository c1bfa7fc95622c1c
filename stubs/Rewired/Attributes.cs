// Stand-in for Rewired's editor attributes (Rewired is absent): ActionIdProperty and the Rewired.Dev field-info markers.
using System;
using UnityEngine;

namespace Rewired
{
    /// <summary>Marks an int field as an action (or category) id chosen from the constants of the given class.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ActionIdPropertyAttribute : PropertyAttribute
    {
        public readonly Type type;

        public ActionIdPropertyAttribute(Type type)
        {
            this.type = type;
        }
    }
}

namespace Rewired.Dev
{
    /// <summary>Describes an action id constant: its action category and friendly name.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ActionIdFieldInfoAttribute : Attribute
    {
        public string categoryName;
        public string friendlyName;
    }

    /// <summary>Describes a player id constant: its friendly name.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class PlayerIdFieldInfoAttribute : Attribute
    {
        public string friendlyName;
    }
}
