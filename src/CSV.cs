/*
 * Turns table text into typed objects. ReadRows splits the text into rows of cells, ToClassArray
 * maps each header cell to a field, and Parse converts each non-empty cell, calling itself again
 * for types filled through an implicit conversion.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

/// <summary>
/// Reads a config table: the first row names the public fields, every later row becomes one
/// object. Fields may be quoted ("a,b" and "" for a quote inside); an empty cell keeps the
/// field's default; a column with no matching field is skipped.
/// </summary>
public static class CSV
{
    public static T[] ToClassArray<T>(string text)
    {
        List<List<string>> rows = ReadRows(text);
        if (rows.Count == 0)
        {
            return new T[0];
        }
        FieldInfo[] columns = new FieldInfo[rows[0].Count];
        for (int i = 0; i < columns.Length; i++)
        {
            // The header name is trimmed. GetField gives null for a name with no public instance
            // field, and that null is what makes the fill loop skip the column.
            columns[i] = typeof(T).GetField(rows[0][i].Trim(), BindingFlags.Public | BindingFlags.Instance);
        }
        // The header row makes no object, so a header plus three rows gives three objects.
        T[] result = new T[rows.Count - 1];
        for (int r = 1; r < rows.Count; r++)
        {
            // True allows a non-public parameterless constructor. The object is kept boxed so that
            // SetValue on a struct T changes this box, which is then unboxed into the result.
            object boxed = Activator.CreateInstance(typeof(T), true);
            List<string> cells = rows[r];
            // A short row leaves its remaining fields at their defaults. Cells past the header's
            // width are ignored.
            for (int i = 0; i < columns.Length && i < cells.Count; i++)
            {
                if (columns[i] != null && cells[i].Length > 0)
                {
                    columns[i].SetValue(boxed, Parse(cells[i], columns[i].FieldType));
                }
            }
            result[r - 1] = (T)boxed;
        }
        return result;
    }

    /// <summary>
    /// Converts one cell to the field's type. Obscured types are filled through their implicit
    /// conversion from the plain type they hide.
    /// </summary>
    public static object Parse(string cell, Type type)
    {
        if (type == typeof(string))
        {
            return cell;
        }
        if (type.IsEnum)
        {
            return Enum.Parse(type, cell, true);
        }
        if (type == typeof(bool))
        {
            // Any other text is false, including "0" and "yes".
            return cell == "1" || cell.Equals("true", StringComparison.OrdinalIgnoreCase);
        }
        if (type.IsPrimitive || type == typeof(decimal))
        {
            // The invariant culture makes "1.5" parse the same on every device locale.
            return Convert.ChangeType(cell, type, CultureInfo.InvariantCulture);
        }
        foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Static))
        {
            // The first public static implicit operator that returns the type is used. Its
            // parameter type is parsed recursively, so its cell must convert to that plain type.
            if (method.Name == "op_Implicit" && method.ReturnType == type)
            {
                Type plain = method.GetParameters()[0].ParameterType;
                return method.Invoke(null, new object[] { Parse(cell, plain) });
            }
        }
        throw new FormatException(string.Format("CSV: no conversion to {0}", type.Name));
    }

    private static List<List<string>> ReadRows(string text)
    {
        List<List<string>> rows = new List<List<string>>();
        if (string.IsNullOrEmpty(text))
        {
            return rows;
        }
        List<string> row = new List<string>();
        StringBuilder cell = new StringBuilder();
        // The quoted state can begin anywhere in a cell, and text after a closing quote joins the
        // same cell. Commas and newlines inside quotes stay in the cell.
        bool quoted = false;
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (quoted)
            {
                if (c != '"')
                {
                    cell.Append(c);
                }
                else if (i + 1 < text.Length && text[i + 1] == '"')
                {
                    cell.Append('"');
                    i++;
                }
                else
                {
                    quoted = false;
                }
            }
            else if (c == '"')
            {
                quoted = true;
            }
            else if (c == ',')
            {
                row.Add(cell.ToString());
                cell.Length = 0;
            }
            else if (c == '\n')
            {
                EndRow(rows, row, cell);
                row = new List<string>();
            }
            else if (c != '\r' && c != '\uFEFF')
            {
                cell.Append(c);
            }
        }
        // This flushes the last row even without a final newline. A final newline leaves one empty
        // cell, which EndRow drops.
        EndRow(rows, row, cell);
        return rows;
    }

    private static void EndRow(List<List<string>> rows, List<string> row, StringBuilder cell)
    {
        row.Add(cell.ToString());
        cell.Length = 0;
        // Blank lines are skipped.
        if (row.Count > 1 || row[0].Length > 0)
        {
            rows.Add(row);
        }
    }
}
