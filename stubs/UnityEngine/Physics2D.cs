// Stand-in for UnityEngine.Physics2D (Unity is absent): no contact solving; queries answer from the colliders that exist.
namespace UnityEngine
{
    public static class Physics2D
    {
        /// <summary>When false, the fixed step moves no bodies.</summary>
        public static bool autoSimulation = true;
    }
}
