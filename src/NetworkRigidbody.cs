using UnityEngine;


public class NetworkRigidbody : MonoBehaviour 
{
	/// <summary>
	/// One received snapshot, stamped with the sender's network time so playback can be placed on
	/// the shared clock.
	/// </summary>
	struct State
	{
		internal double timestamp;
		internal Vector3 pos;
		internal Quaternion rot;
	}
	
	private int m_TimestampCount;
	/// <summary>
	/// Slot 0 holds the newest state and higher slots hold older ones. m_TimestampCount says how
	/// many slots are filled, up to 30.
	/// </summary>
	State[] m_BufferedState = new State[30];
	public double m_InterpolationBackTime = 0.15;
	public double m_ExtrapolationLimit = 0.5;

	private Transform _transformMPPlayerName;
	private Camera _refMainCamera;

	public bool isRemote = false;
	
	void Awake () 
	{
		_refMainCamera		 = GameObject.Find("Main Camera").camera;
		// This overrides the inspector value, so playback always runs 200 ms behind Network.time.
		m_InterpolationBackTime = 0.2;
		// At 33 packets a second, states arrive about 30 ms apart, so 30 slots cover roughly 0.9
		// s.
		Network.sendRate = 33.0f;
	}

	public void SetTransformMPPlayerName(Transform nameTrans)
	{
		_transformMPPlayerName = nameTrans;
	}
	
	void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info)
	{
		Vector3 syncPosition = Vector3.zero;
		Quaternion syncRotation = Quaternion.identity;
		if (stream.isWriting)
		{
			syncPosition = rigidbody.position;
			syncRotation = rigidbody.rotation;
	        stream.Serialize(ref syncPosition);
	        stream.Serialize(ref syncRotation);
		}
		else
		{
			stream.Serialize(ref syncPosition);
			stream.Serialize(ref syncRotation);

		    if(m_BufferedState[0].timestamp >= info.timestamp)
		    {
		        Debug.Log("Packet TOO OLD");
		    }

			// shift the buffer sideways, deleting the oldest state
			for (int i=m_BufferedState.Length-1;i>=1;i--)
			{
				m_BufferedState[i] = m_BufferedState[i-1];
			}
			
			// record current state in slot 0
			State state;
			state.timestamp = info.timestamp;
			state.pos = syncPosition;
			state.rot = syncRotation;
			m_BufferedState[0] = state;
			
			// Capped at the buffer length so the search in Update never reads past the array.
			m_TimestampCount = Mathf.Min(m_TimestampCount + 1, m_BufferedState.Length);
		}
	}
	
	void Update () 
	{
	
		// Only remote bikes are replayed from the buffer. For the local bike, only the name tag is
		// moved.
		if (isRemote)
		{
			// This is the target playback time of the rigid body
			double interpolationTime = Network.time - m_InterpolationBackTime;

			// Use interpolation if the target playback time is present in the buffer
			if (m_BufferedState[0].timestamp > interpolationTime)
			{
				// Go through buffer and find correct state to play back
				for (int i=0; i<m_TimestampCount; i++)
				{
					// When no state is old enough, the oldest filled slot is used. With a single
					// state, lhs and rhs are the same slot and t stays 0.
					if (m_BufferedState[i].timestamp <= interpolationTime || i == m_TimestampCount-1)
					{
						// The state one slot newer (<100ms) than the best playback state
						State rhs = m_BufferedState[Mathf.Max(i-1, 0)];
						// The best playback state (closest to 100 ms old (default time))
						State lhs = m_BufferedState[i];
						
						// Use the time between the two slots to determine if interpolation is necessary
						double lenght = rhs.timestamp - lhs.timestamp;
						// Example: lhs at 10.000 s, rhs at 10.030 s and a target of 10.015 s give
						// t = 0.5.
						float t = 0.0F;
						// As the time difference gets closer to 100 ms t gets closer to 1 in 
						// which case rhs is only used
						if (lenght > 0.0001)
							t = (float)((interpolationTime - lhs.timestamp) / lenght);
						
						// if t=0 => lhs is used directly
						transform.localPosition = Vector3.Lerp(lhs.pos, rhs.pos, t);
						transform.localRotation = Quaternion.Slerp(lhs.rot, rhs.rot, t);


						//update remote player name position
						if(_transformMPPlayerName && _refMainCamera)
						{
							Vector3 playerPos = transform.position;
							playerPos.y += 3f;
						
							// WorldToViewportPoint gives 0..1 screen coordinates, which is the
							// space a GUI element's position uses. The tag sits 3 units above the
							// bike.
							_transformMPPlayerName.position = _refMainCamera.WorldToViewportPoint(playerPos);
						}

						// Returns so the name tag update at the end of Update is not repeated.
						return;
				  }
				}
			}
			// The target playback time is past the newest state: hold the newest state
			else
			{
				transform.localPosition = m_BufferedState[0].pos;
				transform.localRotation = m_BufferedState[0].rot;
				Debug.Log("Hit interpolation limit. 0 packet time = " + m_BufferedState[0].timestamp + ", interpTime = " + interpolationTime);
			}
			

		}


		//update remote player name position
		if(_transformMPPlayerName && _refMainCamera)
		{
			Vector3 playerPos2 = transform.position;
			playerPos2.y += 3f;	
			_transformMPPlayerName.position = _refMainCamera.WorldToViewportPoint(playerPos2);
		}

	}
}
