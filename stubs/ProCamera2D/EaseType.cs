// Stand-in for ProCamera2D's EaseType (ProCamera2D is absent): the easing curves of room transitions and cinematics.
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    public enum EaseType
    {
        EaseInOut = 0,
        EaseOut = 1,
        EaseIn = 2,
        Linear = 3,
    }

    internal static class Easing
    {
        /// <summary>The eased fraction (0 to 1) for a time fraction t.</summary>
        public static float Apply(EaseType type, float t)
        {
            t = Mathf.Clamp01(t);
            switch (type)
            {
                case EaseType.EaseIn:
                    return t * t;
                case EaseType.EaseOut:
                    return 1.0f - (1.0f - t) * (1.0f - t);
                case EaseType.EaseInOut:
                    return t * t * (3.0f - 2.0f * t);
                default:
                    return t;
            }
        }
    }
}
