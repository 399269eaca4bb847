/*
 * A fixed ring buffer of eight car states sits between network receipt and physics playback. Equal
 * pointers mean the buffer is empty, so at most seven states are held, and a put that would fill
 * it advances the read pointer by four, dropping the oldest.
 */
using UnityEngine;

class  NetDataPipe
{
	const int kPipeCapacity = 8;
	int		_readPtr;
	int		_writePtr;
	
    NetCarSync.State[] _roundBuffer;
	
	public NetDataPipe()
	{
        _roundBuffer = new NetCarSync.State[kPipeCapacity];
	}

	void IncPtr (ref int ptr)
	{
		ptr++;
		if(ptr >= kPipeCapacity)
			ptr = 0;		
	}
	
	// Use this for adding new states to the pipe
	internal void PutState( NetCarSync.State state)
	{
		_roundBuffer[_writePtr] = state;		
		// If this step makes write equal read, the buffer was full. For example, eight puts with
		// no gets wrap write from 7 to 0, which matches read at 0, so read jumps to 4 and slots 4
		// to 7 remain.
		IncPtr (ref _writePtr);
		
		// check over-run
		if( _writePtr == _readPtr)
		{
			// jump the read pointer forward by half the buffer, dropping the oldest states
			for( int i=0; i<(kPipeCapacity/2); i++)
				IncPtr (ref _readPtr);
		}
	}
	
	// Use this for getting the values out of the pipe
	internal bool GetState( ref NetCarSync.State state)
	{
		// has the pipe been emptied?
		if( _readPtr == _writePtr)
		{
			return false;
		}
		
		state = _roundBuffer[_readPtr];
		IncPtr (ref _readPtr);
		
		return true;
	}	
	
	// the number of valid states currently collected in the buffer
	public int	GetNumStates()
	{
		// For example, read 4 and write 0 take the else branch and give 8 - (4 - 0) = 4 states.
		int rc = 0;
		if( _writePtr >= _readPtr)
			rc = (_writePtr - _readPtr);
		else
			rc = (kPipeCapacity - (_readPtr - _writePtr));
		
		return rc;
	}
}
