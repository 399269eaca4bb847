/*
 * Base MonoBehaviour for networked objects, holding a net ID hash and last update tick, with a
 * virtual hook that reads or writes sync data through a NetBitStream.
 */
using UnityEngine;

public class NetMonoBehaviour : MonoBehaviour
{
    // Lame hack to avoid casting
    //  used mostly in the Multiplayer stuff
    public int netIDHash;
    
    public int _lastNetworkUpdateTick;
    
    // <summary>
    /// /// Override to manually serialize multiplayer data. Must be implemented for sync data to be serialized. One UpdateOwner
    /// object must exist per multiplayer game - the transform/rigidbody actor you want to synchronize.
    /// </summary>
    /// <param name="stream">Stream.</param>
    /// <param name="info">Info.</param>
    public virtual void OnSerializeNetworkData(NetBitStream stream, NetMessageInfo info)
    {
        
    }
}
