namespace IniParser.Helpers
{
    /// <summary>
    /// Utility class that offers common assertions
    /// </summary>
    static class Assert
    {
        /// <summary>
        /// Asserts that the string has no blank spaces.
        /// </summary>
        /// <param name="s">String to test</param>
        /// <returns>True if it has no spaces</returns>
        internal static bool StringHasNoBlankSpaces(string s)
        {
            // Only the space character is checked, so tabs and other whitespace pass. A null
            // string throws.
            return !s.Contains(" ");
        }
    }
}
