using UnityEngine;

namespace Storybook
{
    //--------------------------------------------------------------------------
    // PullPushObjReference
    //--------------------------------------------------------------------------
    /// <summary>
    /// Class used to store reference
    /// </summary>
    public class PullPushObjReference : MonoBehaviour
    {
        /// <summary>
        /// Lets other objects or colliders find the owning pull push object through this component.
        /// </summary>
        [Tooltip("The manager of the pull push object")]
        public PullPushObj pullPushObj;
    }
}//end namespace
