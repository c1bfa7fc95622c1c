/*
 * A contract for turning parsed INI data into a string, paired with a parser configuration that
 * can be read and replaced.
 */
using IniParser.Model.Configuration;

namespace IniParser.Model.Formatting
{
   public interface IIniDataFormatter
   {
      string IniDataToString(IniData iniData);

      IniParserConfiguration Configuration { get; set; }
   }
}
