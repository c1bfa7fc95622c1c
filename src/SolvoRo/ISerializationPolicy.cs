using System;
using System.Reflection;

namespace SolvoRo
{
    /// <summary>
    /// A policy works at two levels: per type through AllowNonSerializableTypes and per member
    /// through ShouldSerializeMember.
    /// </summary>
    public interface ISerializationPolicy
    {
        /// <summary>
        /// The ID of the serialization policy.
        /// </summary>
        string ID { get; }

        /// <summary>
        /// Indicates whether or not it is acceptable for types which are not marked with [Serializable] to be serialized.
        /// </summary>
        bool AllowNonSerializableTypes { get; }

        /// <summary>
        /// Determines whether a given member should be included in the serialization stream or not.
        /// </summary>
        /// <param name="member">The member to test.</param>
        bool ShouldSerializeMember(MemberInfo member);
    }
}
