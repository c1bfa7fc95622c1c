// Stand-in for PlayMaker's FsmArray (PlayMaker is absent): an array variable of one element type, kept in a typed array (floats, ints, bools, strings) or a general one.
using System;
using System.Globalization;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    [Serializable]
    public class FsmArray : NamedVariable
    {
        [SerializeField]
        private VariableType elementType = VariableType.Unknown;

        /// <summary>
        /// Elements of other types go to objectValues, an object[] that Unity does not serialize.
        /// PlayMaker instead keeps vectors and object references in their own serialized arrays.
        /// </summary>
        public float[] floatValues = new float[0];
        public int[] intValues = new int[0];
        public bool[] boolValues = new bool[0];
        public string[] stringValues = new string[0];

        /// <summary>Elements of the other types (game objects, objects, vectors, colors, ...).</summary>
        public object[] objectValues = new object[0];

        public FsmArray()
        {
        }

        public FsmArray(string name) : base(name)
        {
        }

        /// <summary>The element type; changing it keeps the length and resets the elements.</summary>
        public VariableType ElementType
        {
            get { return elementType; }
            set
            {
                if (elementType == value)
                {
                    return;
                }
                int length = Length;
                elementType = value;
                floatValues = new float[0];
                intValues = new int[0];
                boolValues = new bool[0];
                stringValues = new string[0];
                objectValues = new object[0];
                Resize(length);
            }
        }

        public int Length
        {
            get { return Storage().Length; }
        }

        /// <summary>The elements as objects (a copy: write through Set, Values = or the typed arrays).</summary>
        public object[] Values
        {
            get
            {
                Array storage = Storage();
                object[] result = new object[storage.Length];
                for (int i = 0; i < result.Length; i++)
                {
                    result[i] = storage.GetValue(i);
                }
                return result;
            }
            set
            {
                object[] source = value ?? new object[0];
                Resize(0);
                Resize(source.Length);
                for (int i = 0; i < source.Length; i++)
                {
                    Set(i, source[i]);
                }
            }
        }

        public override VariableType VariableType
        {
            get { return VariableType.Array; }
        }

        public override object RawValue
        {
            get { return Values; }
            set { Values = value as object[]; }
        }

        public object Get(int index)
        {
            return Storage().GetValue(index);
        }

        public void Set(int index, object value)
        {
            switch (elementType)
            {
                case VariableType.Float:
                    floatValues[index] = value == null ? 0.0f : Convert.ToSingle(value, CultureInfo.InvariantCulture);
                    break;
                case VariableType.Int:
                    intValues[index] = value == null ? 0 : Convert.ToInt32(value, CultureInfo.InvariantCulture);
                    break;
                case VariableType.Bool:
                    boolValues[index] = value != null && Convert.ToBoolean(value, CultureInfo.InvariantCulture);
                    break;
                case VariableType.String:
                    stringValues[index] = value == null ? null : value.ToString();
                    break;
                default:
                    objectValues[index] = value;
                    break;
            }
        }

        public void Resize(int newLength)
        {
            switch (elementType)
            {
                case VariableType.Float:
                    Array.Resize(ref floatValues, newLength);
                    break;
                case VariableType.Int:
                    Array.Resize(ref intValues, newLength);
                    break;
                case VariableType.Bool:
                    Array.Resize(ref boolValues, newLength);
                    break;
                case VariableType.String:
                    Array.Resize(ref stringValues, newLength);
                    break;
                default:
                    Array.Resize(ref objectValues, newLength);
                    break;
            }
        }

        private Array Storage()
        {
            switch (elementType)
            {
                case VariableType.Float:
                    return floatValues;
                case VariableType.Int:
                    return intValues;
                case VariableType.Bool:
                    return boolValues;
                case VariableType.String:
                    return stringValues;
                default:
                    return objectValues;
            }
        }

        internal override NamedVariable CloneUnowned()
        {
            FsmArray copy = (FsmArray)base.CloneUnowned();
            copy.floatValues = (float[])floatValues.Clone();
            copy.intValues = (int[])intValues.Clone();
            copy.boolValues = (bool[])boolValues.Clone();
            copy.stringValues = (string[])stringValues.Clone();
            copy.objectValues = (object[])objectValues.Clone();
            return copy;
        }

        public override string ToString()
        {
            return elementType + "[" + Length + "]";
        }
    }
}
