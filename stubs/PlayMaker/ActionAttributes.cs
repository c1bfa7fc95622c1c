// Stand-in for PlayMaker's action attributes (PlayMaker is absent): editor markers; UIHint, ArrayEditor and ObjectType are also read when an FSM fills an action's empty fields.
using System;

namespace HutongGames.PlayMaker
{
    /// <summary>The built-in action categories the actions name.</summary>
    public enum ActionCategory
    {
        /// <summary>
        /// Only three categories exist in this stub; PlayMaker's own ActionCategory enum lists many
        /// more.
        /// </summary>
        Array,
        Character,
        GUI,
    }

    /// <summary>How the editor shows a field; UIHint.Variable makes an empty field "None".</summary>
    public enum UIHint
    {
        None,
        Variable,
        FsmBool,
        FsmEvent,
        Layer,
        Animation,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActionCategoryAttribute : Attribute
    {
        private readonly string m_category;

        public ActionCategoryAttribute(string category)
        {
            m_category = category;
        }

        public ActionCategoryAttribute(ActionCategory category)
        {
            m_category = category.ToString();
        }

        public string Category
        {
            get { return m_category; }
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class TooltipAttribute : Attribute
    {
        private readonly string m_text;

        public TooltipAttribute(string text)
        {
            m_text = text;
        }

        public string Text
        {
            get { return m_text; }
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RequiredFieldAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RequiredAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class UIHintAttribute : Attribute
    {
        private readonly UIHint m_hint;

        public UIHintAttribute(UIHint hint)
        {
            m_hint = hint;
        }

        public UIHint Hint
        {
            get { return m_hint; }
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class NoteAttribute : Attribute
    {
        private readonly string m_text;

        public NoteAttribute(string text)
        {
            m_text = text;
        }

        public string Text
        {
            get { return m_text; }
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class CheckForComponentAttribute : Attribute
    {
        private readonly Type m_type;

        public CheckForComponentAttribute(Type type)
        {
            m_type = type;
        }

        public Type Type
        {
            get { return m_type; }
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ActionSectionAttribute : Attribute
    {
        private readonly string m_section;

        public ActionSectionAttribute(string section)
        {
            m_section = section;
        }

        public string Section
        {
            get { return m_section; }
        }
    }

    /// <summary>The enum or object type an FsmEnum / FsmObject field holds.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ObjectTypeAttribute : Attribute
    {
        private readonly Type m_objectType;

        public ObjectTypeAttribute(Type objectType)
        {
            m_objectType = objectType;
        }

        public Type ObjectType
        {
            get { return m_objectType; }
        }
    }

    /// <summary>The element type (and size limits) of an FsmArray field.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ArrayEditorAttribute : Attribute
    {
        private readonly VariableType m_variableType;

        /// <summary>
        /// Only the variable type is kept in this stub; the element name and the fixed, minimum and
        /// maximum sizes are dropped, while PlayMaker's attribute keeps them for its array editor.
        /// </summary>
        public ArrayEditorAttribute(VariableType variableType, string elementName, int fixedSize, int minSize, int maxSize)
        {
            m_variableType = variableType;
        }

        public VariableType VariableType
        {
            get { return m_variableType; }
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class CompoundArrayAttribute : Attribute
    {
        /// <summary>
        /// All three names are dropped in this stub, while PlayMaker's attribute keeps them as
        /// properties.
        /// </summary>
        public CompoundArrayAttribute(string name, string firstArrayName, string secondArrayName)
        {
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class TitleAttribute : Attribute
    {
        private readonly string m_text;

        public TitleAttribute(string text)
        {
            m_text = text;
        }

        public string Text
        {
            get { return m_text; }
        }
    }
}
