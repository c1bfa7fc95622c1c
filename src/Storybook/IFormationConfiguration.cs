/*
 * Contract for one arrangement of a character group into indexed slots, with its own trigger
 * collider and GameObjects. Members check whether a slot count is supported and set up or remove
 * the arrangement for a character list. A start and complete pair brackets a switch from a
 * previous formation to a new one, and a separate call handles each fixed update. Other members
 * place the formation, toggle slot rotation and joints, and read slot positions, offsets, size and
 * total mass.
 */
using UnityEngine;

using System.Collections.Generic;

namespace Storybook
{
    public interface IFormationConfiguration
    {
        Collider2D  FormationTrigger { get; }
        GameObject  BrigadeGameObject { get; }
    
        //Check if the Configurator is supported by the formation
        bool        IsSupported             (int slotCount);
        /// <summary>
        /// Setup takes the characters plus a FormationModule and a list of CharaFormationModule,
        /// while RemoveConfiguration later takes only the characters.
        /// </summary>
        void        SetupConfiguration      (List<Character> characterList, FormationModule formationModule, List<CharaFormationModule> charaFormationModuleList);

        void        MoveAdditionalBodiesToStartPosition(Vector3 formationPosition);
        void        TranslateAdditionalBodiesToStartPosition(Vector3 formationPosition);

        void        FixedUpdateConfiguration(List<Character> characterList);

        /// <summary>
        /// Receives both the formation being left and the one being entered; a caller that omits
        /// overrideInterpolationTime passes -1.0f.
        /// </summary>
        void        ConfigurationStart      (IFormation previousFormation, IFormation newFormation, List<Character> characterList, float overrideInterpolationTime = -1.0f);
        void        ConfigurationComplete   (List<Character> characterList);

        void        RemoveConfiguration     (List<Character> characterList);
        
        void        TranslatePhysicsSlotToFormationPosition();

        void        RestoreRotation();
        void        EnableSlotRotation();
        void        DisableSlotRotation();

        /// <summary>
        /// Two separate switches: one for the additional joints and one for the characters' joints.
        /// </summary>
        void        SetEnabledAdditionalJoints(bool enabled);
        void        SetEnabledCharactersJoints(bool enabled);
        void        SetFormationGameObject (GameObject formationGO);
        GameObject  GetFormationGameObject ();
        GameObject  GetSlotParentObject();

        int         GetSlotCount();
        float       GetTotalMass();
        GameObject  GetSlotByIndex(int slotIndex);

        void        SetFormationInterpolator(FormationInterpolator interpolator);
        
        /// <summary>
        /// A caller that leaves out moveFormationReference passes true.
        /// </summary>
        void        SetFormationPosition    (Vector3 position, bool moveFormationReference = true);
        Vector3     GetFormationPosition    ();

        void                    SetFormationPositionOffset  (Vector3 offset);
        PositionCharacterData   GetPositionCharaData        (int index);
        /// <summary>
        /// This overload also takes a coordinateOrigin for the slot data it returns.
        /// </summary>
        PositionCharacterData   GetPositionCharaData        (int index, Vector2 coordinateOrigin);
        Vector3                 GetFormationPositionOffset  ();

        Vector3                 GetStaticFormationSize      ();
        Vector3                 GetStaticFormationOffset    ();

        void                    ApplyPositions              (List<Character> characterList);

        string                  GetFormationSlotsName       ();

        float                   GetConfigurationBuildTime   ();

        bool                    RotateCharaPositionOnActivation();
    }
}
