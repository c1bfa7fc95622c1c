/*
 * Serializable subclass that adds nothing to CharaFormationModule.
 */
using UnityEngine;

namespace Storybook{
[System.Serializable]
public class CharaLineModule : CharaFormationModule {
	
}

}
