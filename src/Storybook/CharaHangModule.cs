/*
 * Empty serializable subclass relying fully on CharaFormationModule.
 */
using UnityEngine;
using System;

namespace Storybook{
[System.Serializable]
public class CharaHangModule : CharaFormationModule {

}

}
