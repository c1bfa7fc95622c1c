using System;
using System.IO;
using IniParser.Model;
using IniParser.Model.Formatting;
using IniParser.Parser;

namespace IniParser
{
    /// <summary>
    ///     Generic class in charge of parsing a stream-based resource into a IConfiguration.
    /// </summary>
    public class StreamIniDataParser
    {
        #region Constructors & Initialization

        /// <summary>
        ///     Initializes the instance using the Default constructions for the
        ///     <see cref="IniParser.Model.IniData" /> and <see cref="IniParser.Parser.IniDataParser" /> classes.
        /// </summary>
        public StreamIniDataParser() : this(new IniDataParser())
        {
        }

        /// <summary>
        ///     Initializes the instance with the specified data parser.
        /// </summary>
        /// <param name="parser">Parser that will be used internally to parse and write ini.</param>
        public StreamIniDataParser(IniDataParser parser)
        {
            // The parser is stored as given and used only by ReadData; both WriteData overloads
            // format through IniData itself.
            Parser = parser;
        }

        #endregion

        /// <summary>
        ///     Parser instance used internally
        /// </summary>
        public IniDataParser Parser { get; protected set; }

        #region Public Functions

        /// <summary>
        ///     Reads the stream resource and produces an ini data instance
        /// </summary>
        /// <param name="reader">reader to obtain the configuration from</param>
        /// <returns>A newly created IConfiguration instance with the resource configuration.</returns>
        public IniData ReadData(StreamReader reader)
        {
            // The whole remaining stream is read into one string before parsing starts, so memory
            // use grows with the file size.
            if (reader == null)
                throw new ArgumentNullException("reader");

            // The reader is left open; disposing it stays with the caller.
            return Parser.Parse(reader.ReadToEnd());
        }

        /// <summary>
        ///     Writes the internal IConfiguration instance to the stream using the default formatting.
        /// </summary>
        /// <param name="writer">StreamWriter instance to be written to</param>
        /// <param name="iniData">
        ///     The IIniData instance that wwill be used to generate
        ///     the ini resource.
        /// </param>
        public void WriteData(StreamWriter writer, IniData iniData)
        {
            if (iniData == null)
                throw new ArgumentNullException("iniData");
            if (writer == null)
                throw new ArgumentNullException("writer");

            // The StreamWriter is neither flushed nor closed here, so the caller must flush or
            // dispose it before the text is sure to reach the stream.
            writer.Write(iniData.ToString());
        }

        /// <summary>
        ///     Writes the internal IConfiguration instance to the stream using the IniFormatter basic Instance.
        /// </summary>
        /// <param name="writer">StreamWriter instance to be written to</param>
        /// <param name="iniData">IIniData instance.</param>
        /// <param name="formatter">
        ///     The formatting to apply when writing the ini resource.
        /// </param>
        public void WriteData(StreamWriter writer, IniData iniData, IIniDataFormatter formatter)
        {
            // All three arguments are checked before anything is written, so a null argument never
            // leaves a partial write behind.
            if (formatter == null)
                throw new ArgumentNullException("formatter");
            if (iniData == null)
                throw new ArgumentNullException("iniData");
            if (writer == null)
                throw new ArgumentNullException("writer");

            writer.Write(iniData.ToString(formatter));
        }

        #endregion
    }
}
