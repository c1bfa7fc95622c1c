/*
 * Sets a sound component parameter from an animator for a given sound event, and reports as a bool
 * whether to update at a given setter instant.
 */
using UnityEngine;

namespace Storybook
{
   public interface AnimatorToSoundComponentParameterSetter
   {
      void SetValue(Animator animator, SoundComponent soundComponent, ObjectId soundEventId, SetterInstant instant);
      bool UpdateOnInstant(SetterInstant instant);
   }
}
