/*
 * Static helpers that read and write int and string preferences through the anti-cheat library's
 * ObscuredPrefs, with a default value returned when a key is absent.
 */
using CodeStage.AntiCheat.ObscuredTypes;

public class LocalPrefs
{
	/// <summary>
	/// プレイヤープリファグレンス（Int型）
	/// </summary>
	/// <returns>The int.</returns>
	/// <param name="key">Key.</param>
	/// <param name="defaultValue">Default value.</param>
	public
	static int GetInt(string key, int defaultValue = 0)
	{
		return ObscuredPrefs.GetInt(key,defaultValue);
	}
	public
	static void SetInt(string key, int value)
	{
		ObscuredPrefs.SetInt(key ,value);
	}
	public
	static string GetString(string key, string defaultValue = "")
	{
		return ObscuredPrefs.GetString(key ,defaultValue);
	}
	public
	static void SetString(string key, string value)
	{
		ObscuredPrefs.SetString(key ,value);
		// Only string writes are saved immediately. SetInt does not call Save.
		ObscuredPrefs.Save();
	}
}
