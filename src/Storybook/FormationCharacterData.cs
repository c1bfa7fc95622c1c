/*
 * Plain holders for per-slot formation data: a target pose with its rotation direction, a joint
 * map keyed by int, and a list of extra 2D joints.
 */
using UnityEngine;
using System.Collections.Generic;
using Rewired;

namespace Storybook
{
    public class PositionCharacterData
    {
        public RotationSide rotationBehaviour;
        public Vector3 position = new Vector3();
        public Quaternion rotation = new Quaternion();
    }

    public class ConstraintCharacterData
    {
        public Dictionary<int, JointDistance> jointMap = new Dictionary<int, JointDistance>();
    }

    public class AdditionalConstraintData
    {
        public List<Joint2D> jointList = new List<Joint2D>();
    }
}
