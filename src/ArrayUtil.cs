/*
 * Formats a list as bracketed, comma-separated text, such as [1, 2, 3], with an optional delegate
 * that turns each element into text.
 */
using System.Collections.Generic;
using System.Text;

public class ArrayUtil
{
    /// <summary>
    /// A null list yields "null" and an empty list yields "[]".
    /// </summary>
    public static string ToString<T>(IList<T> list, ToStringDelegate<T> stringify = null)
    {
        if (list == null) { return "null"; }

        StringBuilder sb = new StringBuilder();
        sb.Append("[");
        for (int i = 0; i < list.Count; i++)
        {
            if (i > 0)
            {
                sb.Append(", ");
            }

            T element = list[i];
            if (stringify == null)
            {
                // With no delegate, the element goes through StringBuilder.Append(object), so a
                // null element adds nothing: ["a", null] gives "[a, ]".
                sb.Append(element);
            }
            else
            {
                string s = stringify(element);
                sb.Append(s);
            }
        }
        sb.Append("]");
        return sb.ToString();
    }

    public delegate string ToStringDelegate<T>(T value);
}
