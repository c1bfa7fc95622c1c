/*
 * Serializable CharaFormationModule subclass that declares no members.
 */
using UnityEngine;

namespace Storybook{
[System.Serializable]
public class CharaStandardModule : CharaFormationModule {
}

}
