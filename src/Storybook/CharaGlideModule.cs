/*
 * Serializable CharaFormationModule subclass with no added members.
 */
using UnityEngine;
using Storybook.CameraSystem;

namespace Storybook{
[System.Serializable]
public class CharaGlideModule : CharaFormationModule {
}

}
