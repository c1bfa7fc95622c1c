/*
 * Serializable subclass that inherits CharaFormationModule unchanged.
 */
using UnityEngine;

namespace Storybook{
[System.Serializable]
public class CharaPyramidModule : CharaFormationModule {
	
}
}
