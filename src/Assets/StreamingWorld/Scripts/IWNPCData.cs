/*
 * Holds an NPC spawn record whose Data is a flat int list laid out as [id, posx, posz, target
 * ids...]. The setter reads the first three slots and converts every later element into a target
 * with Convert.ToInt32.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;

public class IWNPCData
{
	public	int	id;
	public	int	posx;
	public	int	posz;
	public	int	posy;
	public	List<int>	targets = new List<int>();
		
	public	IWNPCData()
	{
		
	}

	public	IWNPCData(int id)
	{
		this.id = id;
	}

	public	IList	Data
	{
		get
		{
			List<int>	lst = new List<int>();
			lst.Add(id);
			lst.Add(posx);
			lst.Add(posz);
			lst.AddRange(targets);
			return lst;
		}
		set
		{
			id = Convert.ToInt32(value[0]);
			posx = Convert.ToInt32(value[1]);
			posz = Convert.ToInt32(value[2]);
			for (int i = 3; i < value.Count; i++)
				targets.Add(Convert.ToInt32(value[i]));
		}
	}
}
