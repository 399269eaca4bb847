using System;
using UnityEngine;

public static class Achievements
{
    /// <summary>
    /// Reports progress (0 to 100 percent) on the achievement with the service's id.
    /// </summary>
    public static void UpdateAchievement(string id, double percent, Action<bool> callback)
    {
        Social.ReportProgress(id, percent, callback);
    }
}
