/*
 * Runs a coroutine on the given MonoBehaviour and tells CoroutineSystem when it starts and, once
 * it completes, when it ends.
 */
using System.Collections;
using UnityEngine;

namespace Storybook
{
	public class DTCoroutine
	{
		private Coroutine coroutine;

		public IEnumerator NestedCoroutine(MonoBehaviour obj, IEnumerator coro, ObjectId id, string coroName)
		{
			coroutine = obj.StartCoroutine(coro);

			CoroutineSystem.Instance.CoroutineStarted(id, coroName);
			yield return coroutine;

			CoroutineSystem.Instance.CoroutineEnded(id, coroName);
		}
	}
}
