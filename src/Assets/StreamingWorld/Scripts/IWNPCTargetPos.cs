/*
 * Pairs a position with its IWNPCTarget and an IWNPCMovement. The movement is null until it is
 * assigned through NPC or the public _npc field.
 */
using UnityEngine;

public class IWNPCTargetPos
{
	private	Vector3	_pos;
	private	IWNPCTarget	_target;
	public	IWNPCMovement	_npc;

	public	IWNPCTargetPos(Vector3 pos, IWNPCTarget target)
	{
		_pos = pos;
		_target = target;
	}

	public	Vector3	Pos
	{
		get
		{
			return _pos;
		}
		set
		{
			_pos = value;
		}
	}

	public	IWNPCTarget	Target
	{
		get
		{
			return _target;
		}
		set
		{
			_target = value;
		}
	}

	public	IWNPCMovement	NPC
	{
		get
		{
			return _npc;
		}
		set
		{
			_npc = value;
		}
	}
}
