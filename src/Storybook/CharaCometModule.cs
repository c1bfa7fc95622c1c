/*
 * Serializable CharaFormationModule subclass that adds nothing of its own.
 */
using UnityEngine;

namespace Storybook{
[System.Serializable]
public class CharaCometModule : CharaFormationModule {
	
}

}
