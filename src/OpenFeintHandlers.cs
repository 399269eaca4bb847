/*
 * Start logs and sets a static startup flag; LaunchDashboard only logs, and the other handlers are
 * empty.
 */
using System;
using UnityEngine;

[Serializable]
public class OpenFeintHandlers : MonoBehaviour
{
	public OpenFeintHandlers() {}
	
	[System.NonSerialized]
	public static bool isStartupCheckCompleted = false;

	static OpenFeintHandlers()
	{
	}

	public virtual void Start()
	{
		Debug.Log("OpenFeintHandler - Start");

		if (!isStartupCheckCompleted)
				isStartupCheckCompleted = true;
	}

	public virtual void LoginToOpenFeintIfNecessary() {}

	public virtual void LaunchDashboard()
	{
		Debug.Log("Launch OpenFeint Dashboard");
	}

	public virtual void ShowOpenFeintLeaderboard() {}

	public virtual void Main() {}
}
