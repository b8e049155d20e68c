/*
 * Serializable lists of Base and Override material pairs keyed by level name; the private _foldout
 * flag is not serialized.
 */
using UnityEngine;

[System.Serializable]
public class IWMaterialSwap
{
	public	Material	Base, Override;
}

[System.Serializable]
public class IWLevelMaterial
{
	public	string	LevelName;
	public	IWMaterialSwap[]	Swap;

	bool    _foldout;

	public  bool    Foldout
	{
		get { return _foldout;    }
		set { _foldout = value;   }
	}

}
