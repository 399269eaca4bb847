/*
 * Writes each analytics event name to the Unity debug log, prefixed with "Analytics: ".
 */
using UnityEngine;

public static class AnalyticsMediator
{
    public static void FireEvent(string eventName)
    {
        Debug.Log("Analytics: " + eventName);
    }
}
