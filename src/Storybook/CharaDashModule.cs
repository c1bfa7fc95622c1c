/*
 * Empty serializable subclass; every member comes from CharaFormationModule.
 */
using UnityEngine;

namespace Storybook{
[System.Serializable]
public class CharaDashModule : CharaFormationModule {
	
}

}
