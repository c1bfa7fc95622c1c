/*
 * Two actions that read and write float arrays in a PlayMaker state. ArrayFloatGetClosest scans
 * the array for the element nearest to an input value, looking either above or below it according
 * to a delegate chosen on each run, and writes both the value and its index. ArraySetFloat writes
 * one value at an index after checking the bounds. Both do their work once in OnEnter, repeat it
 * on every OnUpdate when everyFrame is set, and otherwise finish right after entering. When a
 * lookup or write cannot be done, they fire a configured event instead of changing anything.
 */
using Storybook;

namespace HutongGames.PlayMaker.Actions
{
    /// <summary>
    /// Get a value from a float array that is closest to the given value. It could be specified if the closest value must be greater or lower than inputValue
    /// </summary>
    [ActionCategory(ActionCategory.Array)]
    [Tooltip("Get a value from a float array that is closest to the given value. It could be specified if the closest value must be greater or lower than inputValue")]
    public class ArrayFloatGetClosest : FsmStateAction
    {
        [RequiredField]
        [UIHint(UIHint.Variable)]
        [Tooltip("The Array Variable to use.")]
        public FsmArray array;

        [RequiredField]
        [UIHint(UIHint.Variable)]
        [Tooltip("The value to look for")]
        public FsmFloat inputValue;

        [Tooltip("If true the greater closest value will be returned, otherwise the lower")]
        public FsmBool greaterValue;

        [UIHint(UIHint.Variable)]
        [Tooltip("Store the value found in a variable.")]
        public FsmFloat storeValue;

        [UIHint(UIHint.Variable)]
        [Tooltip("Store the index of the value found in a variable.")]
        public FsmInt indexValue;

        [Tooltip("Repeat every frame while the state is active.")]
        public bool everyFrame;

        [ActionSection("Events")]

        [Tooltip("The event to trigger if the value doesn't exist")]
        public FsmEvent noFoundEvent;

        /// <summary>
        /// Returns how far tmpValue is from testValue when tmpValue lies on the wanted side, or -1
        /// to reject it; DoFindValue keeps the smallest result that is not negative.
        /// </summary>
        private delegate float TestValueFunction(float testValue, float tmpValue);

        public override void Reset()
        {
            array = null;
            inputValue = null;
            greaterValue = false;
            everyFrame = false;
            storeValue = null;
            noFoundEvent = null;
            indexValue = null;
        }

        public override void OnEnter()
        {
            DoFindValue();

            if (!everyFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            DoFindValue();
        }

        private void DoFindValue()
        {
            // Fires noFoundEvent and writes nothing when there is no array, no output variable to
            // fill, or the array does not hold floats, so the float storage read below is only
            // used for float arrays.
            if (array.IsNone || (storeValue.IsNone && indexValue.IsNone) || array.ElementType != VariableType.Float)
            {
                Fsm.Event(noFoundEvent);
                return;
            }

            TestValueFunction testFunction = LookForLower;
            if (greaterValue.Value)
            {
                testFunction = LookForGreater;
            }

            float testValue = inputValue.Value;

            // -1 means no candidate has been accepted yet; index stays -1 for an empty array or
            // when every element is on the wrong side, and that leads to noFoundEvent below.
            float diffValue = -1f;
            int index = -1;
            float value = 0;

            for (int i = 0; i < array.Length; ++i)
            {
                float tmpValue = array.floatValues[i];
                float dif = testFunction(testValue, tmpValue);
                // Example with [1, 4, 7] and input 5: looking lower gives distances 4, 1 and -1,
                // so 4 at index 1 wins; looking greater gives -1, -1 and 2, so 7 at index 2 wins.
                // An exact match has distance 0 and is accepted.
                if (dif >= 0)
                {
                    // Strict less-than keeps the earliest element on a tie, so [4, 4] with input 5
                    // looking lower yields index 0.
                    if (dif < diffValue || diffValue < 0f)
                    {
                        diffValue = dif;
                        index = i;
                        value = tmpValue;
                    }
                }
            }

            if (index < 0)
            {
                Fsm.Event(noFoundEvent);
            }
            else
            {
                // Each output is written only if it is set, so either one may be left as None.
                if (!storeValue.IsNone)
                {
                    storeValue.Value = value;
                }

                if (!indexValue.IsNone)
                {
                    indexValue.Value = index;
                }
            }
        }

        private float LookForGreater(float testValue, float valueToTest)
        {
            // Greater-or-equal, so an element equal to the input counts, at distance 0;
            // LookForLower mirrors this for the other side.
            if (valueToTest >= testValue)
            {
                return valueToTest - testValue;
            }

            return -1;
        }

        private float LookForLower(float testValue, float valueToTest)
        {
            if (valueToTest <= testValue)
            {
                return testValue - valueToTest;
            }

            return -1;
        }
    }

    /// <summary>
    /// Set the float value at an index in an array variable.
    /// </summary>
    [ActionCategory("DTales/Array")]
    [Tooltip("Set the float value at an index. Index must be between 0 and the number of items -1. First item is index 0.")]
    public class ArraySetFloat : FsmStateAction
    {
        [RequiredField]
        [UIHint(UIHint.Variable)]
        [Tooltip("The Array Variable to use.")]
        public FsmArray array;

        [Tooltip("The index into the array.")]
        public FsmInt index;

        [RequiredField]
        [Tooltip("Set the float value of the array at the specified index.")]
        public FsmFloat value;

        [Tooltip("Repeat every frame while the state is active.")]
        public bool everyFrame;

        [ActionSection("Events")]

        [Tooltip("The event to trigger if the index is out of range")]
        public FsmEvent indexOutOfRange;

        public override void Reset()
        {
            array = null;
            index = null;
            value = null;
            everyFrame = false;
            indexOutOfRange = null;
        }

        public override void OnEnter()
        {
            DoGetValue();

            if (!everyFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            DoGetValue();
        }

        void DoGetValue()
        {
            // Without an array it returns quietly and does not fire indexOutOfRange.
            if (array.IsNone)
            {
                return;
            }

            // Valid indices run from 0 to Length - 1; with 3 items, index 3 or -1 fires
            // indexOutOfRange and leaves the array unchanged.
            if (index.Value >= 0 && index.Value < array.Length)
            {
                array.floatValues[index.Value] = value.Value;
            }
            else
            {
                Fsm.Event(indexOutOfRange);
            }
        }
    }
}
