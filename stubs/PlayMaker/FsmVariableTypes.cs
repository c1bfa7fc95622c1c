// Stand-in for PlayMaker's variable types (PlayMaker is absent): FsmFloat, FsmInt, FsmBool, FsmString, FsmGameObject, FsmVector2/3, FsmColor, FsmQuaternion, FsmEnum, FsmObject, each with its value and the implicit conversion from a plain value.
using System;
using System.Globalization;
using UnityEngine;
using Object = UnityEngine.Object;

namespace HutongGames.PlayMaker
{
    [Serializable]
    public class FsmFloat : NamedVariable
    {
        [SerializeField]
        private float value;

        public FsmFloat()
        {
        }

        public FsmFloat(string name) : base(name)
        {
        }

        public float Value
        {
            get { return value; }
            set { this.value = value; }
        }

        public override VariableType VariableType
        {
            get { return VariableType.Float; }
        }

        public override object RawValue
        {
            get { return value; }
            set { this.value = value == null ? 0.0f : Convert.ToSingle(value, CultureInfo.InvariantCulture); }
        }

        public static implicit operator FsmFloat(float value)
        {
            return new FsmFloat { Value = value };
        }
    }

    [Serializable]
    public class FsmInt : NamedVariable
    {
        [SerializeField]
        private int value;

        public FsmInt()
        {
        }

        public FsmInt(string name) : base(name)
        {
        }

        public int Value
        {
            get { return value; }
            set { this.value = value; }
        }

        public override VariableType VariableType
        {
            get { return VariableType.Int; }
        }

        public override object RawValue
        {
            get { return value; }
            set { this.value = value == null ? 0 : Convert.ToInt32(value, CultureInfo.InvariantCulture); }
        }

        public static implicit operator FsmInt(int value)
        {
            return new FsmInt { Value = value };
        }
    }

    [Serializable]
    public class FsmBool : NamedVariable
    {
        [SerializeField]
        private bool value;

        public FsmBool()
        {
        }

        public FsmBool(string name) : base(name)
        {
        }

        public bool Value
        {
            get { return value; }
            set { this.value = value; }
        }

        public override VariableType VariableType
        {
            get { return VariableType.Bool; }
        }

        public override object RawValue
        {
            get { return value; }
            set { this.value = value != null && Convert.ToBoolean(value, CultureInfo.InvariantCulture); }
        }

        public static implicit operator FsmBool(bool value)
        {
            return new FsmBool { Value = value };
        }
    }

    [Serializable]
    public class FsmString : NamedVariable
    {
        [SerializeField]
        private string value = "";

        public FsmString()
        {
        }

        public FsmString(string name) : base(name)
        {
        }

        public string Value
        {
            get { return value; }
            set { this.value = value ?? ""; }
        }

        public override VariableType VariableType
        {
            get { return VariableType.String; }
        }

        public override object RawValue
        {
            get { return value; }
            set { this.value = value == null ? "" : value.ToString(); }
        }

        public static implicit operator FsmString(string value)
        {
            return new FsmString { Value = value };
        }
    }

    [Serializable]
    public class FsmGameObject : NamedVariable
    {
        [SerializeField]
        private GameObject value;

        public FsmGameObject()
        {
        }

        public FsmGameObject(string name) : base(name)
        {
        }

        public GameObject Value
        {
            get { return value; }
            set { this.value = value; }
        }

        public override VariableType VariableType
        {
            get { return VariableType.GameObject; }
        }

        public override object RawValue
        {
            get { return value; }
            set { this.value = value as GameObject; }
        }

        public static implicit operator FsmGameObject(GameObject value)
        {
            return new FsmGameObject { Value = value };
        }
    }

    [Serializable]
    public class FsmVector2 : NamedVariable
    {
        [SerializeField]
        private Vector2 value;

        public FsmVector2()
        {
        }

        public FsmVector2(string name) : base(name)
        {
        }

        public Vector2 Value
        {
            get { return value; }
            set { this.value = value; }
        }

        public override VariableType VariableType
        {
            get { return VariableType.Vector2; }
        }

        public override object RawValue
        {
            get { return value; }
            set { this.value = value is Vector3 ? (Vector2)(Vector3)value : value == null ? Vector2.zero : (Vector2)value; }
        }

        public static implicit operator FsmVector2(Vector2 value)
        {
            return new FsmVector2 { Value = value };
        }
    }

    [Serializable]
    public class FsmVector3 : NamedVariable
    {
        [SerializeField]
        private Vector3 value;

        public FsmVector3()
        {
        }

        public FsmVector3(string name) : base(name)
        {
        }

        public Vector3 Value
        {
            get { return value; }
            set { this.value = value; }
        }

        public override VariableType VariableType
        {
            get { return VariableType.Vector3; }
        }

        public override object RawValue
        {
            get { return value; }
            set { this.value = value is Vector2 ? (Vector3)(Vector2)value : value == null ? Vector3.zero : (Vector3)value; }
        }

        public static implicit operator FsmVector3(Vector3 value)
        {
            return new FsmVector3 { Value = value };
        }
    }

    [Serializable]
    public class FsmColor : NamedVariable
    {
        [SerializeField]
        private Color value = Color.black;

        public FsmColor()
        {
        }

        public FsmColor(string name) : base(name)
        {
        }

        public Color Value
        {
            get { return value; }
            set { this.value = value; }
        }

        public override VariableType VariableType
        {
            get { return VariableType.Color; }
        }

        public override object RawValue
        {
            get { return value; }
            set { this.value = value == null ? Color.black : (Color)value; }
        }

        public static implicit operator FsmColor(Color value)
        {
            return new FsmColor { Value = value };
        }
    }

    [Serializable]
    public class FsmQuaternion : NamedVariable
    {
        [SerializeField]
        private Quaternion value = Quaternion.identity;

        public FsmQuaternion()
        {
        }

        public FsmQuaternion(string name) : base(name)
        {
        }

        public Quaternion Value
        {
            get { return value; }
            set { this.value = value; }
        }

        public override VariableType VariableType
        {
            get { return VariableType.Quaternion; }
        }

        public override object RawValue
        {
            get { return value; }
            set { this.value = value == null ? Quaternion.identity : (Quaternion)value; }
        }

        public static implicit operator FsmQuaternion(Quaternion value)
        {
            return new FsmQuaternion { Value = value };
        }
    }

    /// <summary>An enum value of a given enum type (kept by name, so it survives Instantiate).</summary>
    [Serializable]
    public class FsmEnum : NamedVariable
    {
        [SerializeField]
        private string enumName = "";

        [SerializeField]
        private int intValue;

        [NonSerialized]
        private Type m_enumType;

        public FsmEnum()
        {
        }

        public FsmEnum(string name) : base(name)
        {
        }

        public FsmEnum(string name, Type enumType, int intValue) : base(name)
        {
            EnumType = enumType;
            this.intValue = intValue;
        }

        public Type EnumType
        {
            get
            {
                if (m_enumType == null && !string.IsNullOrEmpty(enumName))
                {
                    m_enumType = Type.GetType(enumName);
                }
                return m_enumType;
            }
            set
            {
                m_enumType = value;
                enumName = value == null ? "" : value.AssemblyQualifiedName;
            }
        }

        public Enum Value
        {
            get { return EnumType == null ? null : (Enum)Enum.ToObject(EnumType, intValue); }
            set
            {
                if (value == null)
                {
                    intValue = 0;
                    return;
                }
                EnumType = value.GetType();
                intValue = Convert.ToInt32(value, CultureInfo.InvariantCulture);
            }
        }

        public override VariableType VariableType
        {
            get { return VariableType.Enum; }
        }

        public override object RawValue
        {
            get { return Value; }
            set
            {
                if (value is Enum)
                {
                    Value = (Enum)value;
                }
                else
                {
                    intValue = value == null ? 0 : Convert.ToInt32(value, CultureInfo.InvariantCulture);
                }
            }
        }

        public static implicit operator FsmEnum(Enum value)
        {
            return new FsmEnum { Value = value };
        }
    }

    /// <summary>A UnityEngine.Object of a given type.</summary>
    [Serializable]
    public class FsmObject : NamedVariable
    {
        [SerializeField]
        private Object value;

        [SerializeField]
        private string typeName = "";

        [NonSerialized]
        private Type m_objectType;

        public FsmObject()
        {
        }

        public FsmObject(string name) : base(name)
        {
        }

        public Type ObjectType
        {
            get
            {
                if (m_objectType == null && !string.IsNullOrEmpty(typeName))
                {
                    m_objectType = Type.GetType(typeName);
                }
                return m_objectType ?? typeof(Object);
            }
            set
            {
                m_objectType = value;
                typeName = value == null ? "" : value.AssemblyQualifiedName;
            }
        }

        public Object Value
        {
            get { return value; }
            set { this.value = value; }
        }

        public override VariableType VariableType
        {
            get { return VariableType.Object; }
        }

        public override object RawValue
        {
            get { return value; }
            set { this.value = value as Object; }
        }

        public static implicit operator FsmObject(Object value)
        {
            return new FsmObject { Value = value };
        }
    }
}
