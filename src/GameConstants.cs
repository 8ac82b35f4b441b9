/// <summary>
/// Constants shared by the lobby and the server.
/// </summary>
public class GameConstants
{
	/// <summary>
	/// The mode picked in the lobby (GameManager.m_SelectMode). NORMAL, LASTMANSTANDING and SURVIVAL
	/// are the gametype sent in enter_request and returned by info_room, the same numbers as
	/// GameType and the mode table ids; GUIDE is the training mode played offline as GameType._SINGLE.
	/// SceneMain indexes its 4-entry mode arrays with these values.
	/// </summary>
	public enum GAMEMODE
	{
		NORMAL = 0,
		LASTMANSTANDING = 1,
		SURVIVAL = 2,
		GUIDE = 3,
	}
}
