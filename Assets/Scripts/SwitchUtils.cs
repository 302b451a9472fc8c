/*
 * Keeps a static focus flag, true at start, and lets callers store a new value and notify
 * FocusChanged subscribers in one call.
 */
using System;
using UnityEngine;

public class SwitchUtils : MonoBehaviour
{
    public static bool focused
    {
        get
        {
            return _focused;
        }
        // Setting this property alone does not raise FocusChanged.
        set
        {
            if (_focused != value)
            {
                _focused = value;
            }
        }
    }
    public static  event Action<bool> FocusChanged;
    private static bool _focused = true;
    private static bool initialized = false;
    public static void Init()
    {
        if (initialized) return;

        initialized = true;
    }
    /// <summary>
    /// Subscribers are notified even when the value is unchanged.
    /// </summary>
    public static void TriggerFocusChanged(bool focused)
    {
        SwitchUtils.Init();
        SwitchUtils.focused = focused;
        // The event is null when nothing has subscribed.
        if (SwitchUtils.FocusChanged != null)
        {
            SwitchUtils.FocusChanged(focused);
        }
    }
}
