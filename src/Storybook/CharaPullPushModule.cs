/*
 * Empty serializable subclass; behavior comes entirely from CharaFormationModule.
 */
using UnityEngine;
using System;

namespace Storybook{
[System.Serializable]
public class CharaPullPushModule : CharaFormationModule {
}

}
