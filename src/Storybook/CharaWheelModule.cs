/*
 * Empty serializable subclass of CharaFormationModule.
 */
using UnityEngine;

namespace Storybook{
[System.Serializable]
public class CharaWheelModule : CharaFormationModule {
	
}
}
