/*
 * Only stores which EnemyAlliesKeepDistanceGroup this object is assigned to.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace Storybook
{
	public class EnemyAlliesKeepDistance : MonoBehaviour
	{
		public EnemyAlliesKeepDistanceGroup group;
	}
}
