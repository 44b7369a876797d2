/*
 * When a static exception has been stored, Start appends its type, message and a shortened stack
 * trace to the UILabel on the same object and then sends a bug report.
 */
using UnityEngine;

public class Bailout : MonoBehaviour
{
    /// <summary>
    /// Assigned outside this class before the component starts; while it is null, Start does
    /// nothing.
    /// </summary>
    public static System.Exception exception;

    void Start()
    {
        if (exception != null)
        {
            UILabel label = GetComponent<UILabel>();
            if (label != null)
            {
                string text = label.text;
                
                // add condensed stacktrace
                string[] stack = exception.StackTrace.Split(new char[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
                string condensed = "";
                int lines = 8;
                for (int i = 0; i < lines && i < stack.Length; ++i)
                {
                    if (i != 0)
                    {
                        condensed += "\n";
                    }
                    condensed += stack[i];
                }

                text += "\n\n" + exception.GetType() + ": " + exception.Message + "\n" + condensed;
                
                label.text = text;
            }

            // The report is sent even when there is no label to show the text.
            BugReportUtil.SendReport( "Bailout", exception.Message, exception, null );
        }
    }
}
