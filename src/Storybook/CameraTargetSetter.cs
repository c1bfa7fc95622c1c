/*
 * Serializable config that picks one of three kinds of camera target: the formation's own
 * transform, a brigade character looked up by id, or a fixed GameObject. SetCamera passes the
 * chosen target and the configured transition time to SetTargetAndRemoveAllAsync.
 * GetTargetTransform only resolves the target, so callers such as the rails triggers can pass it
 * on. CheckConfig only logs problems and neither throws nor changes the config.
 */
using System;
using UnityEngine;
using Storybook.CameraSystem;

namespace Storybook
{
    /// <summary>
    /// Wrapper class to set the camera follow target.
    /// </summary>
    [Serializable]
    public class CameraTargetSetter
    {
        /// <summary>
        /// Class for configuring the camera.
        /// </summary>
        [Serializable]
        public class CameraSetterConfig
        {
            /// <summary>
            /// Selects which of CharacterId and Target is read, and the other is ignored. BRIGADE
            /// is the first member, so a new config targets the formation itself.
            /// </summary>
            [SerializeField, Header("Type of Target")]
            public TargetType TargetKind;

            [SerializeField, Header("Id of brigade Chara")]
            public ObjectId CharacterId;

            [SerializeField, Header("Target GameObject")]
            public GameObject Target;

            /// <summary>
            /// Passed as the transition time to SetTargetAndRemoveAllAsync, and rails triggers read
            /// it as their influence time.
            /// </summary>
            [SerializeField, Header("Transition Time")]
            public float Time;
        }

        /// <summary>
            /// Simple Enum to understand the type of entity is the target.
            /// </summary>
        [Serializable]
        public enum TargetType
        {
            BRIGADE,
            BRIGADE_CHARA,
            GAMEOBJECT
        };

        public CameraSetterConfig CameraSetConfig;

        /// <summary>
        /// Temp method to validate the config.
        /// </summary>
        public void CheckConfig()
        {
            // BRIGADE needs no extra data and so has no check. An id of 0 counts as no character
            // selected.
            if (CameraSetConfig.TargetKind == TargetType.BRIGADE_CHARA)
            {
                if (CameraSetConfig.CharacterId.Id == 0)
                {
                    Debug.LogError("Invalid Brigade Chara selected!");
                    return;
                }
            }
            else if (CameraSetConfig.TargetKind == TargetType.GAMEOBJECT)
            {
                if (CameraSetConfig.Target == null)
                {
                    Debug.LogError("Target Game Object is null!");
                    return;
                }
            }
        }

        /// <summary>
        /// Sets the camera target.
        /// </summary>
        /// <param name="formationReference"></param>
        public void SetCamera(FormationReference formationReference)
        {
            switch (CameraSetConfig.TargetKind)
            {
                case TargetType.BRIGADE:
                    CameraSystem.CameraSystem.Instance.SetTargetAndRemoveAllAsync(formationReference.transform, CameraSetConfig.Time);
                    break;
                case TargetType.BRIGADE_CHARA:
                    // The ObjectId is converted to int for the brigade lookup.
                    Character Charater = formationReference.GetBrigade().GetCharacterById((int)CameraSetConfig.CharacterId);
                    CameraSystem.CameraSystem.Instance.SetTargetAndRemoveAllAsync(Charater.gameObject.transform, CameraSetConfig.Time);
                    break;
                case TargetType.GAMEOBJECT:
                    CameraSystem.CameraSystem.Instance.SetTargetAndRemoveAllAsync(CameraSetConfig.Target.transform, CameraSetConfig.Time);
                    break;
                // Reached only by a value outside the three members, for example an integer cast
                // to TargetType.
                default:
                    Debug.LogError("Invalid selection!!!");
                    break;
            }
        }

        /// <summary>
        /// Returns the camera target.
        /// </summary>
        /// <param name="formationReference"></param>
        public Transform GetTargetTransform(FormationReference formationReference)
        {
            // Makes the same selection as SetCamera but returns the transform instead of applying
            // it, returning null only in the default case.
            switch (CameraSetConfig.TargetKind)
            {
                case TargetType.BRIGADE:
                    return formationReference.transform;
                case TargetType.BRIGADE_CHARA:
                    Character character = formationReference.GetBrigade().GetCharacterById((int)CameraSetConfig.CharacterId);
                    return character.gameObject.transform;
                case TargetType.GAMEOBJECT:
                    return CameraSetConfig.Target.transform;
                default:
                    Debug.LogError("Invalid selection!!!");
                    return null;
            }
        }
    }
}
