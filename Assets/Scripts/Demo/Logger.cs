/*
 * Appends frame-stamped lines to a text field on a Logger component, adding that component to the
 * object on first use; the Conditional attribute drops every call outside the editor.
 */
using System.Diagnostics;
using UnityEngine;

public class Logger : MonoBehaviour
{
    [TextArea(5, 100)]
    public string log;

    [Conditional("UNITY_EDITOR")]
    public static void Log(Component component, string s)
    {
        var logger = component.GetComponent<Logger>();
        if (logger == null)
        {
            logger = component.gameObject.AddComponent<Logger>();
        }
        // At frame 42 with s "hit", this appends "42: hit" and a newline.
        logger.log += Time.frameCount + ": " + s + "\n";
    }

    [Conditional("UNITY_EDITOR")]
    public static void Clear(Component component)
    {
        var logger = component.GetComponent<Logger>();
        if (logger == null)
        {
            logger = component.gameObject.AddComponent<Logger>();
        }
        logger.log = "";
    }
}
