/*
 * Evaluates a serializable 2D cubic Bezier curve defined by two end points and two control points.
 */
using System;
using UnityEngine;

namespace Storybook.Utils
{
    [System.Serializable]
    public class Bezier
    {
        [SerializeField]
        public Vector2 mStartPoint;

        [SerializeField]
        public Vector2 mEndPoint;

        [SerializeField]
        public Vector2 mStartControlPoint;

        [SerializeField]
        public Vector2 mEndControlPoint;

        public Bezier()
        {
        }

        /// <summary>
        /// De Casteljau evaluation. The three control-polygon segments are lerped, then the two
        /// resulting segments, then the final pair. At t = 0.5 the result is (start +
        /// 3·startControl + 3·endControl + end) / 8.
        /// </summary>
        private void GetBezier(ref Vector2 result, Vector2 p1, Vector2 p1c, Vector2 p2, Vector2 p2c, float t)
        {
            Vector2 p1cp1 = Vector2.Lerp(p1, p1c, t);
            Vector2 p1cp2 = Vector2.Lerp(p1c, p2c, t);
            Vector2 p2cp2 = Vector2.Lerp(p2c, p2, t);

            Vector2 cpInterp1 = Vector2.Lerp(p1cp1, p1cp2, t);
            Vector2 cpInterp2 = Vector2.Lerp(p1cp2, p2cp2, t);

            result = Vector2.Lerp(cpInterp1, cpInterp2, t);
        }

        /// <summary>
        /// Vector2.Lerp clamps its parameter to [0, 1], so values below 0 return mStartPoint and
        /// values above 1 return mEndPoint.
        /// </summary>
        public void GetPointAt(ref Vector2 result, float value)
        {
            GetBezier(ref result, mStartPoint, mStartControlPoint, mEndPoint, mEndControlPoint, value);
        }
    }    
}
