/*
 * Serializable CharaFormationModule subclass without members of its own.
 */
using UnityEngine;

namespace Storybook{
[System.Serializable] 

public class CharaPetrifiedModule : CharaFormationModule {
	
}

}
