/*
 * Returns the device's unique identifier as reported by Unity's SystemInfo.deviceUniqueIdentifier.
 */
namespace Gamelib
{
	/// <summary>
	/// 端末固有IDを取得する
	/// </summary>
	public
	class DeviceID
	{
		public
		DeviceID()
		{}

		public static
		string GetDeviceID()
		{
			return UnityEngine.SystemInfo.deviceUniqueIdentifier;
		}
	}
}
