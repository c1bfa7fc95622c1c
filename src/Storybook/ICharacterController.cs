/*
 * A controller for a list of characters. It is set up with a formation, started with the
 * controller it replaces and the characters, driven through fixed and regular updates, then ended.
 * It can also copy its jump-related state out into a CharacterControllerState.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Storybook
{
   public interface ICharacterController
   {
      void SetupController(IFormation formation);

      void FixedUpdateController();
      void UpdateController();

      void StartController(ICharacterController previousController, List<Character> characterList);
      void EndController(List<Character> characterList);

      void ExtractControllerState(out CharacterControllerState controllerState);
   }
}
