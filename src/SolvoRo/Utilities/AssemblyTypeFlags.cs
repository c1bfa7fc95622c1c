using System;
using System.Linq;

namespace SolvoRo.Utilities
{
    /// <summary>
    /// An enumerator with custom flags for fetching type names from assemblies.
    /// </summary>
    [Flags]
    public enum AssemblyTypeFlags
    {
        /// <summary>
        /// None is zero; Enum.HasFlag(None) is true for any value, so test it with equality.
        /// </summary>
        None = 0,

        //
        // assemblies that contain type definitions from the user, custom plugins, Unity or the C# standard library
        //

        UserTypes = 1 << 0,
        PluginTypes = 1 << 1,

        UnityTypes = 1 << 2,

        UserEditorTypes = 1 << 3,
        PluginEditorTypes = 1 << 4,

        UnityEditorTypes = 1 << 5,

        OtherTypes = 1 << 6,

        //
        // custom groups
        //

        CustomTypes = UserTypes | PluginTypes | UserEditorTypes | PluginEditorTypes,

        /// <summary>
        /// GameTypes is 1|2|4|64 = 71 and EditorTypes is 8|16|32 = 56, so All is 127, every base
        /// bit set.
        /// </summary>
        GameTypes = UserTypes | PluginTypes | UnityTypes | OtherTypes,

        EditorTypes = UserEditorTypes | PluginEditorTypes | UnityEditorTypes,

        All = GameTypes | EditorTypes
    }
}
