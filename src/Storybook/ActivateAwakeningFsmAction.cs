/*
 * PlayMaker action that, on entering its state, marks the chosen GameObject's Character as
 * awakening from stun and finishes at once. A missing object or Character logs an error and
 * finishes without any change.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace Storybook
{
    [ActionCategory("PrileRel/Stun")]
    public class ActivateAwakeningFsmAction : FsmStateAction
    {

        /*********** World components ***********/
        [RequiredField]
        [HutongGames.PlayMaker.Tooltip("Chara to be Stunned")]
        public FsmGameObject CharaFSMGameObject;

        public override void OnEnter()
        {
            base.OnEnter();

            GameObject charaGO = CharaFSMGameObject.Value;
            if (charaGO == null) { Debug.LogError("Chara GameObject is Null!"); Finish(); return; }

            Character character = charaGO.GetComponent<Character>();
            if (character == null) { Debug.LogError("Chara component is Null!"); Finish(); return; }

            character.SetAwakeningFromStun();

            Finish();
        }
    }

}
