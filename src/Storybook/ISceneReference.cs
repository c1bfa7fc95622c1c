/*
 * Pairs a reference ObjectId with the scene GameObject it stands for.
 */
using UnityEngine;

namespace Storybook
{
    public interface ISceneReference
    {
        ObjectId    GetReferenceId();
        GameObject  GetGameObject();
    }
}
