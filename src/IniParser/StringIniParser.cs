using System;
using IniParser.Model;
using IniParser.Parser;

namespace IniParser
{
    ///<summary>
    ///     <para>
    ///         Class in charge of providing parsing and writing services to convert between a string-based representation
    ///         of an ini resource and an ini instance representing the configuration.
    ///     </para>
    ///     <remarks>
    ///         The implementation uses the IniDataParser class to perfom the parsing and writing operations.
    ///     </remarks>
    ///</summary>
    [Obsolete("Use class IniDataParser instead. See remarks comments in this class.")]
    public class StringIniParser
    {
        #region Constructors & Initialization

        /// <summary>
        ///     Initializes the instance using the IniData default constructions.
        /// </summary>
        public StringIniParser() : this(new IniDataParser())
        {
        }

        /// <summary>
        ///     Initializes the instance with the specified data parser.
        /// </summary>
        /// <param name="parser">Parser that will be used internally to parse and write ini.</param>
        public StringIniParser(IniDataParser parser)
        {
            // Only ParseString uses this parser; WriteString formats through IniData.ToString()
            // and ignores it.
            Parser = parser;
        }

        #endregion

        /// <summary>
        ///     Parser instance used internally
        /// </summary>
        public IniDataParser Parser { get; protected set; }

        #region Public Methods

        /// <summary>
        ///     Parses the string to an ini instance
        /// </summary>
        /// <param name="dataStr">
        ///     string data in INI format
        /// </param>
        /// <returns>A IniData instance with the configuration of the parsed string.</returns>
        /// <exception cref="ArgumentException"> Thrown if there are parser errors.</exception>
        public IniData ParseString(string dataStr)
        {
            // A pass-through with nothing caught here, so any parse error from IniDataParser
            // reaches the caller unchanged.
            return Parser.Parse(dataStr);
        }

        /// <summary>
        ///     Parses the configuration instance returning its contents in a string using the
        ///     Default configured formatting.
        /// </summary>
        /// <param name="iniData">
        ///     The configuration to be written.
        /// </param>
        /// <returns>A string with the formatted ini data.</returns>
        /// <exception cref="ArgumentException"> Thrown if there are errors in the contents of the configuration.</exception>
        public string WriteString(IniData iniData)
        {
            // Always uses IniData's default formatting; this class has no overload that takes a
            // formatter.
            return iniData.ToString();
        }

        #endregion
    }
}
