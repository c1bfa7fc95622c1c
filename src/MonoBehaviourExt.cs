/*
 * Starts the given coroutine on obj through a new DTCoroutine's NestedCoroutine and returns that
 * wrapper so callers can track it.
 */
using System.Collections;
using UnityEngine;

public static class MonoBehaviourExt
{
    public static Storybook.DTCoroutine LoadCoroutine(this MonoBehaviour obj, IEnumerator coroutine, Storybook.ObjectId id, string coroName)
    {
        Storybook.DTCoroutine dtCoroutine = new Storybook.DTCoroutine();
        obj.StartCoroutine(dtCoroutine.NestedCoroutine(obj, coroutine, id, coroName));
        return dtCoroutine;
    }
}
