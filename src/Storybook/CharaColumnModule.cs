/*
 * Serializable subclass that inherits CharaFormationModule with no added behavior.
 */
using UnityEngine;

namespace Storybook{
[System.Serializable]
public class CharaColumnModule : CharaFormationModule {
}

}
