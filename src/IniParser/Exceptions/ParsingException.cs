using System;
using System.Reflection;

namespace IniParser.Exceptions
{
    /// <summary>
    /// ParsingException gets triggered when an error occurs while parsing the 
    ///  ini file, such as missing section directive, bad key formation, etc
    /// </summary>
    public class ParsingException : Exception
    {
        /// <summary>
        /// Exeption constructor
        /// </summary>
        /// <param name="msg"></param>
        public ParsingException(string msg)
            : this(msg, 0, string.Empty, null)
        {
        }

        /// <summary>
        /// Exeption constructor
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="innerException"></param>
        public ParsingException(string msg, Exception innerException)
            : this(msg, 0, string.Empty, innerException)
        {
        }

        /// <summary>
        /// Exeption constructor
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="lineNumber"></param>
        /// <param name="lineValue"></param>
        public ParsingException(string msg, int lineNumber, string lineValue)
            : this(msg, lineNumber, lineValue, null)
        {
        }

        /// <summary>
        /// Exeption constructor
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="lineNumber"></param>
        /// <param name="lineValue"></param>
        /// <param name="innerException"></param>
        public ParsingException(string msg, int lineNumber, string lineValue, Exception innerException)
            : base(string.Format("{0} while parsing line number {1} with value '{2}' - IniParser version: {3}", 
                                    msg, lineNumber, lineValue, Assembly.GetExecutingAssembly().GetName().Version), 
                    innerException)
        {
            // The message reads "<msg> while parsing line number <n> with value '<line>' -
            // IniParser version: <version>". Constructors without a line pass 0 and an empty
            // string.
            LibVersion = Assembly.GetExecutingAssembly().GetName().Version;
            LineNumber = lineNumber;
            LineValue = lineValue;
        }

        /// <summary>
        /// Current version of the library
        /// </summary>
        public Version LibVersion
        {
            // Version of the assembly that contains this class. It is set once in the constructor.
            get;
            private set;
        }

        /// <summary>
        /// Number of the line where the exception occurred
        /// </summary>
        public int LineNumber
        {
            // 0 when the exception was built without a line.
            get; 
            private set;
        }

        /// <summary>
        /// Value of the line that caused the exception
        /// </summary>
        public string LineValue
        {
            // Empty string when the exception was built without a line.
            get; 
            private set;
        }
    }
}
