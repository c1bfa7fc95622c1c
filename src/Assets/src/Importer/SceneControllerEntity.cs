/*
 * Declares an empty MonoBehaviour type that DoorSequenceEntity derives from.
 */
using UnityEngine;

namespace Assets.src.Importer
{
    public class SceneControllerEntity : MonoBehaviour
    {
    }
}
