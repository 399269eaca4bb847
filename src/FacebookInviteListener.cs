/*
 * Adapts FacebookHandler's static invite state to IInviteListener; Awake stores the most recently
 * awakened component in the static Instance, and every member forwards to FacebookHandler.
 */
using UnityEngine;

public class FacebookInviteListener : MonoBehaviour, IInviteListener
{
	public static FacebookInviteListener Instance;

	public event System.Action OnInvRecieved
	{
		add
		{
			// Handlers attach to the static event, so they stay attached after this component is
			// gone unless removed.
			FacebookHandler.OnInvRecieved += value;
		}
		remove
		{
			FacebookHandler.OnInvRecieved -= value;
		}
	}

	public RaceInv CurrentInvite
	{
		get 
		{
			return FacebookHandler.CurrentInv;
		}
	}

	private void Awake()
	{
		Instance = this;
	}

	private void Start()
	{

	}

	void OnApplicationPause(bool pause)
	{
		Debug.Log("OnApplicationPause() - Paused: " + pause);
	}

	public void OpenInvites()
	{
	}

	public void GoToInvite()
	{
	}

	public void ClearInvite()
	{
		FacebookHandler.ClearInvite();
	}
}
