/*
 * Exposes an inspector-editable list of Behaviour components under a Component header.
 */
using System.Collections.Generic;
using UnityEngine;

public class ComponentTriggerListener : MonoBehaviour
{
	[Header("Component")]
	public List<Behaviour> target;
}
