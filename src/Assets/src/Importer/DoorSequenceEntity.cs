/*
 * Declares an empty MonoBehaviour subtype of SceneControllerEntity with no members.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Storybook.FSMHelpers;
using UnityEngine.Playables;

namespace Assets.src.Importer
{
    public class DoorSequenceEntity : SceneControllerEntity
    {
    }
}
