/*
 * Inspector settings that name an animator parameter and the state callbacks (enter, update, exit)
 * at which it should be set.
 */
using System;

namespace Storybook
{
    [Serializable]
    public class ParameterSetterWrapper
    {
        public bool setOnEnter;
        public bool setOnUpdate;
        public bool setOnExit;
        public ObjectId parameterName = new ObjectId("Name", ObjectId.Usage.Animator);

        public bool UpdateOnInstant(SetterInstant instant)
        {
            switch (instant)
            {
                case SetterInstant.ON_ENTER:
                    return this.setOnEnter;
                case SetterInstant.ON_UPDATE:
                    return this.setOnUpdate;
                case SetterInstant.ON_EXIT:
                    return this.setOnExit;
            }

            // Any other SetterInstant value answers false.
            return false;
        }
    }
}
