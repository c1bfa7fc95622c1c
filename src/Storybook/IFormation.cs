/*
 * A contract for a formation of characters. It is wired to a manager, a GameObject and an
 * interpolator, given slots from a brigade, activated in a start step and a complete step, and
 * driven each fixed and regular update. It can be frozen, broken, moved or failed over to a
 * fallback formation. It also reports ground and ceiling contact, transition state and average
 * character values, takes damage impulses or forces, and tracks specials by ObjectId.
 */
using UnityEngine;

namespace Storybook
{
   public interface IFormation
   {
      bool IsSupported(Brigade brigade);
      /// <summary>
      /// recreateFormation defaults to false in both this call and SetupEffectInput.
      /// </summary>
      void SetupAudioInput(bool recreateFormation = false);
      void SetupEffectInput(bool recreateFormation = false);
      /// <summary>
      /// Receives the formation being replaced. time defaults to -1 when the caller does not give
      /// one, and ActivateFormationComplete is the matching second step.
      /// </summary>
      void ActivateFormationStart(IFormation previousFormation, float time = -1);
      void ActivateFormationComplete();
      void PositionCharacters();
      void DeactivateController();
      void DeactivateFormation();
      void FreezeFormation();
      void UnfreezeFormation();
      void ResetSpeed();
      void FixedUpdateFormation();
      void UpdateFormation();

      void SetFormationManager(FormationManager fm);
      void SetFormationGameObject(GameObject formationGameObject);
      void SetFormationInterpolator(FormationInterpolator interpolator);
      FormationManager GetFormationManager();
      ICharacterController GetFormationController();
      IFormationConfiguration GetFormationConfiguration();

      void SetFormationAvailable(bool value);
      bool IsFormationAvailable();
      bool CanBeActivated();
      bool IsActivationRequest();
      void BreakFormation();
      ObjectId GetFormationID();
      string GetFormationName();
      string GetFormationSlotsName();
      Collider2D GetFormationTrigger();
      /// <summary>
      /// sizeScale defaults to 1.0 and is applied along with the given layer mask.
      /// </summary>
      Collider2D GetFormationTriggerTouchingCollider(LayerMask layerMask, float sizeScale = 1.0f);
      int GetCharacterCount();
      void ConfigureSlots(Brigade brigade);
      Character GetCharacterInSlot(int slotIndex);
      FormationModule GetFormationModule();
      CharaFormationModule GetCharaFormationModuleInSlot(int slotIndex);
      bool IsFormationOnGround();
      bool IsFormationOnCeil();
      bool NeedReset();
      bool IsInTargetShape();
      bool IsInTransition();
      /// <summary>
      /// Both damage methods take a vector and return, through an out parameter, a separate vector
      /// for the characters.
      /// </summary>
      void ApplyDamageImpulseToFormation(Vector2 damageImpulse, out Vector2 damageImpulseForChara);
      void ApplyDamageForceToFormation(Vector2 damageForce, out Vector2 damageForceForChara);

      /// <summary>
      /// The failure members come in pairs: one for this formation and one for the fallback whose
      /// id this method returns.
      /// </summary>
      ObjectId GetFallbackFormationId();
      void OnFormationFail();
      void OnFallbackFormationFail();
      bool IsFormationFailed();
      FailedFormationReason GetFailedFormationReason();
      bool IsFallbackFormationFailed();

      bool ApplyRotationBehaviourToNextFormation();
      bool CopyCharaOrderToNextFormation();// Sets slot index between formation transition.

      /// <summary>
      /// moveFormationReference defaults to true.
      /// </summary>
      void MoveFormationTo(Vector3 position, bool moveFormationReference = true);
      Vector3 GetFormationPosition();

      float GetAvgCharaGroundAngle();//Average between the all formation grounded characters.
      Vector2 GetAvgCharaCenterOfMass();
      bool IsRepositionNeededOnSelfTransition();

      void LastFrameUpdate();

      // specials
      bool CanStartSpecial(ObjectId specialId);
      void AddSpecial(ObjectId specialId);
      void RemoveSpecial(ObjectId specialId);

      //Return if should activate formation at the start.
      bool DebugAddAtStart();
   }
}
