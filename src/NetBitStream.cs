/*
 * Packs and unpacks the float, int, Vector3 and Quaternion values exchanged between peers behind
 * one Serialize(ref value) call that works in both directions. The write stream appends each
 * value's raw bytes to a growable buffer. The read stream fills the referenced variable from an
 * assigned byte array and moves its cursor on. Nothing in the bytes marks a value's type or
 * boundary, so both sides must serialize the same types in the same order.
 */
using UnityEngine;
using System;

public abstract class NetBitStream 
{
	/// <summary>
	/// Each subclass constructor sets this, and callers branch on isWriting to choose between
	/// sending their state and applying received state.
	/// </summary>
	internal bool _isWriting;
	public bool isWriting
	{
		get { return _isWriting; }
	}
	
	// basic property serialization support
    public abstract void Serialize(ref float val);
	public abstract void Serialize(ref int val);
	public abstract void Serialize(ref Vector3 val);
	public abstract void Serialize(ref Quaternion val);

}

public class NetWriteBitStream : NetBitStream
{
	/// <summary>
	/// The buffer grows by doubling and is reused across Reset calls, so only the first size bytes
	/// hold the current message.
	/// </summary>
	byte[]	_bytes;
	int		_index;
	/// <summary>
	/// These small scratch arrays let Buffer.BlockCopy copy a value's bytes without allocating on
	/// every call.
	/// </summary>
	float[]	_oneFloatArray;
	float[]	_oneVector3Array;
	float[]	_oneQuatArray;
	int[]	_oneIntArray;
	
	public NetWriteBitStream()
	{
		_bytes = new byte[256];
		_index = 0;		// byte index
		_oneFloatArray	= new float [1];
		_oneVector3Array	= new float [3];
		_oneQuatArray	= new float[4];
		_oneIntArray	= new int [1];

		_isWriting = true;
	}
	
	public void Reset()
	{
		_index = 0;	
	}
	
	public byte[]	bytes	{
        get { return _bytes; }
    }
	public int		size 	{
        get { return _index; }
    }

	void ResizeIfNecessary(int size)
	{
		// resize if the array is not big enough
		if( size+_index > _bytes.Length)
		{
			// One doubling always fits the next value, because values here are at most 16 bytes
			// and the buffer is at least 256. For example, index 250 with a 16-byte quaternion
			// grows the buffer from 256 to 512.
			byte[] temp = new byte[_bytes.Length*2];
			Buffer.BlockCopy(_bytes, 0, temp, 0, _bytes.Length);
			_bytes = temp;
		}
		
	}
	
    public override void Serialize (ref float val)
	{
		int	size = 4;
		ResizeIfNecessary(size);
		_oneFloatArray[0] = val;
		// The bytes are copied in the machine's native order, which is the order BitConverter
		// reads them back on the receiving side.
		Buffer.BlockCopy (_oneFloatArray, 0, _bytes, this._index, size);
		_index += size;
	}

	public override void Serialize( ref int val)
	{
		int	size = 4;
		ResizeIfNecessary(size);
		_oneIntArray[0] = val;
		Buffer.BlockCopy (_oneIntArray, 0, _bytes, this._index, size);
		_index += size;
	}
	
	public override void Serialize (ref Vector3 val)
	{
		int	size = 12;
		ResizeIfNecessary(size);	
		_oneVector3Array[0] = val.x;
		_oneVector3Array[1] = val.y;
		_oneVector3Array[2] = val.z;
		Buffer.BlockCopy (_oneVector3Array, 0, _bytes, this._index, size);
		_index += size;
	}
	
	public override void Serialize (ref Quaternion val)
	{
		int	size = 16;
		ResizeIfNecessary(size);	
		_oneQuatArray[0] = val.x;
		_oneQuatArray[1] = val.y;
		_oneQuatArray[2] = val.z;
		_oneQuatArray[3] = val.w;
		Buffer.BlockCopy (_oneQuatArray, 0, _bytes, this._index, size);
		_index += size;
	}

}


public class NetReadBitStream : NetBitStream
{
	int 	_index;
	byte[]	_bytes;	
	public NetReadBitStream()
	{
		_index = 0;
		_bytes = null;
		_isWriting = false;
	}
	
	/// <summary>
	/// This compares against the whole assigned array, so reading runs to its last byte, and Assign
	/// must be called first.
	/// </summary>
	public bool isEof
	{
		get { return _index>=_bytes.Length; }
	}
	
	public void	Assign (byte[] bytes, int startIndex)
	{
		_bytes = bytes;
		_index = startIndex;
	}
	
    public override void Serialize(ref float val)
    {
        // Each read takes the 4 bytes at the cursor. A Vector3 or Quaternion is read as 3 or 4
        // such floats, matching the 12 and 16 bytes the writer emits.
        val = BitConverter.ToSingle(_bytes, _index);
        _index += 4;
    }

	public override void Serialize (ref int val)
	{
		val = BitConverter.ToInt32 (_bytes, _index);
		_index += 4;
	}

    public override void Serialize(ref Vector3 val)
    {
        Serialize(ref val.x);
        Serialize(ref val.y);
        Serialize(ref val.z);
    }
	
	public override void	Serialize( ref Quaternion val)
	{
		Serialize (ref val.x);
		Serialize (ref val.y);
		Serialize (ref val.z);
		Serialize (ref val.w);
	}	
}
