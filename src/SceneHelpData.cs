/*
 * Holds five values given to the constructor; its characterid argument is stored as _robotid.
 */
using UnityEngine;
using UnityEngine.UI;

public class SceneHelpData
{
	public bool _fromoption;
	public int _mode;
	public int _robotid;
	public int _weapontype;
	public string _flag;

	public SceneHelpData(bool fromoption, int mode, int characterid, int weapontype, string flag)
	{
		_fromoption = fromoption;
		_mode = mode;
		_robotid = characterid;
		_weapontype = weapontype;
		_flag = flag;
	}
}
