/*
 * Starts the level system's asynchronous load each time this object is enabled.
 */
using UnityEngine;

namespace Storybook
{
    public class ToLoadedScene : MonoBehaviour
    {
        private void OnEnable()
        {
            LevelSystem.Instance.DoLoadAsync();
        }
    }
}
