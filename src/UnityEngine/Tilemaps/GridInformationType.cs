/*
 * Kinds of value a grid information entry can hold; the enum is internal to its assembly.
 */
using System;

namespace UnityEngine.Tilemaps
{
    [Serializable]
    internal enum GridInformationType
    {
        Integer,
        String,
        Float,
        Double,
        UnityObject,
        Color
    }
}
