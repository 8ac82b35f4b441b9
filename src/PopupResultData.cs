/*
 * Holds a killed-by string and a robot id, both set once by the constructor.
 */
using static GameData;
using UnityEngine;
using UnityEngine.UI;

public class PopupResultData
{
    public string _killedby;

    public int _robotid;

    public PopupResultData(string killedby, int robotid)
    {
        _killedby = killedby;
        _robotid = robotid;
    }
}
