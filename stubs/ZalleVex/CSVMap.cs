// Stand-in for ZalleVex's CSVMap (the CSV plug-in is absent): reads a separated-values file into objects, columns mapped to fields by header name (own small parser).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace ZalleVex
{
    /// <summary>
    /// Fields may be quoted with double quotes; a quoted field can hold the separator, line breaks
    /// and doubled quotes (""). Blank lines are skipped. With a header row, each column fills the
    /// instance field of T whose name equals the header (ordinal, then ignoring case); columns with
    /// no such field are ignored and fields with no column keep their default. Without a header,
    /// columns fill T's instance fields in declaration order. Values are converted to the field's
    /// type with the invariant culture (enums by name or number).
    /// </summary>
    public class CSVMap<T> where T : new()
    {
        public enum FieldSeparator
        {
            SemiComma,
        }

        private readonly char m_separator;
        private readonly bool m_hasHeader;

        public CSVMap(FieldSeparator separator, bool hasHeader)
        {
            m_separator = SeparatorChar(separator);
            m_hasHeader = hasHeader;
        }

        /// <summary>Reads the file at path (UTF-8, BOM allowed) and returns one T per data row.</summary>
        public List<T> loadFromPersistent(string path)
        {
            return Map(Parse(File.ReadAllText(path, Encoding.UTF8)));
        }

        private static char SeparatorChar(FieldSeparator separator)
        {
            switch (separator)
            {
                case FieldSeparator.SemiComma:
                    return ';';
                default:
                    throw new ArgumentOutOfRangeException("separator");
            }
        }

        private List<T> Map(List<List<string>> rows)
        {
            List<T> result = new List<T>();
            FieldInfo[] declared = typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            List<FieldInfo> columns = new List<FieldInfo>();
            int first = 0;
            if (m_hasHeader)
            {
                if (rows.Count == 0)
                {
                    return result;
                }
                foreach (string header in rows[0])
                {
                    columns.Add(FindField(declared, header.Trim()));
                }
                first = 1;
            }
            else
            {
                foreach (FieldInfo field in declared)
                {
                    if (field.IsPublic)
                    {
                        columns.Add(field);
                    }
                }
            }
            for (int r = first; r < rows.Count; r++)
            {
                List<string> row = rows[r];
                object item = new T();
                for (int c = 0; c < row.Count && c < columns.Count; c++)
                {
                    if (columns[c] != null)
                    {
                        columns[c].SetValue(item, Convert(row[c], columns[c].FieldType));
                    }
                }
                result.Add((T)item);
            }
            return result;
        }

        private static FieldInfo FindField(FieldInfo[] fields, string name)
        {
            foreach (FieldInfo field in fields)
            {
                if (field.Name == name)
                {
                    return field;
                }
            }
            foreach (FieldInfo field in fields)
            {
                if (string.Equals(field.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return field;
                }
            }
            return null;
        }

        private static object Convert(string text, Type type)
        {
            if (type == typeof(string))
            {
                return text;
            }
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (text.Trim().Length == 0)
            {
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            }
            if (target.IsEnum)
            {
                return Enum.Parse(target, text.Trim(), true);
            }
            if (target == typeof(bool))
            {
                string t = text.Trim();
                return t == "1" || string.Equals(t, "true", StringComparison.OrdinalIgnoreCase);
            }
            return System.Convert.ChangeType(text.Trim(), target, CultureInfo.InvariantCulture);
        }

        /// <summary>Splits the text into rows of fields.</summary>
        private List<List<string>> Parse(string text)
        {
            List<List<string>> rows = new List<List<string>>();
            List<string> row = new List<string>();
            StringBuilder field = new StringBuilder();
            bool inQuotes = false;
            bool rowHasContent = false;
            int i = 0;
            while (i < text.Length)
            {
                char ch = text[i];
                if (inQuotes)
                {
                    if (ch == '"')
                    {
                        if (i + 1 < text.Length && text[i + 1] == '"')
                        {
                            field.Append('"');
                            i += 2;
                            continue;
                        }
                        inQuotes = false;
                    }
                    else
                    {
                        field.Append(ch);
                    }
                    i++;
                    continue;
                }
                if (ch == '"')
                {
                    inQuotes = true;
                    rowHasContent = true;
                }
                else if (ch == m_separator)
                {
                    row.Add(field.ToString());
                    field.Clear();
                    rowHasContent = true;
                }
                else if (ch == '\r' || ch == '\n')
                {
                    EndRow(rows, ref row, field, ref rowHasContent);
                    if (ch == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                    {
                        i++;
                    }
                }
                else
                {
                    field.Append(ch);
                    // A line of nothing but blanks counts as a blank line.
                    rowHasContent = rowHasContent || !char.IsWhiteSpace(ch);
                }
                i++;
            }
            EndRow(rows, ref row, field, ref rowHasContent);
            return rows;
        }

        private static void EndRow(List<List<string>> rows, ref List<string> row, StringBuilder field, ref bool rowHasContent)
        {
            if (rowHasContent)
            {
                row.Add(field.ToString());
                rows.Add(row);
            }
            row = new List<string>();
            field.Clear();
            rowHasContent = false;
        }
    }
}
