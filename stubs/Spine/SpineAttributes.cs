// Stand-in for Spine's inspector attributes (the Spine runtime is absent): markers on fields that hold animation and slot names.
using UnityEngine;

public class SpineAnimation : PropertyAttribute
{
}

public class SpineSlot : PropertyAttribute
{
}
