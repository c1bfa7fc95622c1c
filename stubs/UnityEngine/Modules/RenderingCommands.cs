// Stand-in for UnityEngine.Rendering's CommandBuffer and RenderTargetIdentifier (Unity is absent): commands are recorded, never executed.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    /// <summary>Keeps the commands recorded into it, in order, for the host to read; nothing is drawn.</summary>
    public class CommandBuffer
    {
        private readonly List<string> m_commands = new List<string>();

        public string name { get; set; }

        /// <summary>The recorded commands, e.g. "BeginSample Name".</summary>
        public IList<string> Commands
        {
            get { return m_commands.AsReadOnly(); }
        }

        public void BeginSample(string name)
        {
            Record("BeginSample " + name);
        }

        public void EndSample(string name)
        {
            Record("EndSample " + name);
        }

        internal void Record(string command)
        {
            m_commands.Add(command);
        }
    }

    /// <summary>Names a render target (the host names source and destination).</summary>
    public struct RenderTargetIdentifier
    {
        private readonly string m_name;

        public RenderTargetIdentifier(string name)
        {
            m_name = name;
        }

        public override string ToString()
        {
            return m_name ?? "";
        }
    }
}
