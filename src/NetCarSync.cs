/*
 * Keeps a car's transform in step across peers. The owning peer writes its transform into the
 * outgoing stream. Remote copies queue each newer received position and rotation in a NetDataPipe
 * and apply one per physics step. Each frame it also places a name label above the car in viewport
 * space.
 */
using UnityEngine;

public class NetCarSync : NetMonoBehaviour
{
    /// <summary>
    /// One received position and rotation of the car.
    /// </summary>
    internal struct State
    {
        internal Vector3 pos;
        internal Quaternion rot;
        internal static readonly State zero = new State { pos = Vector3.zero, rot = Quaternion.identity };
    }

    private NetDataPipe _dataPipe;
    private bool _isLocalPlayer = false;
    private Transform _transformMPPlayerName;
    private Camera _refMainCamera;
    /// <summary>
    /// This holds the tick of the last accepted state. It starts at 0, so only states stamped with
    /// a positive tick are accepted.
    /// </summary>
    private int _lastRemoteTick;

    public void SetLocalPlayerFlag(bool flag)
    {
        _isLocalPlayer = flag;
    }

    public void SetTransformMPPlayerName(Transform nameTrans)
    {
        _transformMPPlayerName = nameTrans;
    }

    void Awake()
	{
        _dataPipe = new NetDataPipe();
        _refMainCamera = GameObject.Find("Main Camera").GetComponent<Camera>();
	}
	
	public override void OnSerializeNetworkData( NetBitStream stream, NetMessageInfo info)
	{					
		// The writer sends 12 bytes of position and then 16 of rotation. The reading branch and
		// NetService's skip path read the same 28 bytes in the same order.
		if( stream.isWriting)
		{
			Vector3 pos		= transform.position;
			Quaternion rot	= transform.rotation;
			stream.Serialize( ref pos);
			stream.Serialize( ref rot);
		}
		else
		{
            State remoteState = State.zero;
            stream.Serialize(ref remoteState.pos);
            stream.Serialize(ref remoteState.rot);
            ProcessRecievedState(info.timestamp, remoteState);
		}
	}
    void OnEnable()
    {
        NetService.RegisterNetEntity(this);
    }
	void OnDestroy()
	{
		NetService.UnregisterNetEntity(this);
	}

    void OnDisable()
    {
        NetService.UnregisterNetEntity(this);
    }

    void ConsumeState()
    {
        State state = State.zero;
        bool consumed = _dataPipe.GetState(ref state);
        if (consumed)
        {
            transform.position = state.pos;
            transform.rotation = state.rot;
        }
    }
    void ProcessRecievedState(int remoteTick, State newState)
    {
        // The timestamp is the sender's tick for the whole packet. For example, if the last tick
        // was 40, a received 39 or 40 gives 0 or less and the state is dropped, while 41 is
        // queued.
        int offsetTicks = (remoteTick - _lastRemoteTick);
        if (offsetTicks <= 0)
        {
            Debug.Log("Drop out of order state " + remoteTick);
            return;
        }

        _lastRemoteTick = remoteTick;

        _dataPipe.PutState(newState);
    }

    void FixedUpdate()
    {
        if (!_isLocalPlayer)
        {
            // Remote cars take at most one queued state per FixedUpdate, and when the pipe is
            // empty the car stays where it is.
            ConsumeState();
        }
    }

    void Update()
    {
        if (_transformMPPlayerName && _refMainCamera)
        {
            Vector3 MPPlayerNamePos = this.transform.position;
            MPPlayerNamePos.y += 3; 
            // The label sits 3 world units above the car and is given viewport coordinates (0 to 1
            // across the visible screen) rather than a world position.
            _transformMPPlayerName.position = _refMainCamera.WorldToViewportPoint(MPPlayerNamePos);
        }
    }

}
