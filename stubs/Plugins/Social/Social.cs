// Stand-in for Unity's Social API (UnityEngine.Social, UnityEngine.SocialPlatforms): one local user
// that is not authenticated; Authenticate answers false unless a test's own call
// (LocalUser.SetTestUser) has set a user.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
	public interface IUserProfile
	{
		string id { get; }
		string userName { get; }
	}

	public interface ILocalUser : IUserProfile
	{
		bool authenticated { get; }
		void Authenticate(Action<bool> callback);
	}

	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
	}

	public class LocalUser : ILocalUser
	{
		private static string s_TestId;
		private static string s_TestName;

		public string id { get; private set; } = string.Empty;
		public string userName { get; private set; } = string.Empty;
		public bool authenticated { get; private set; }

		/// Test hook (never called by the game): the next Authenticate succeeds as this user; null clears it.
		public static void SetTestUser(string id, string userName)
		{
			s_TestId = id;
			s_TestName = userName;
		}

		public void Authenticate(Action<bool> callback)
		{
			authenticated = s_TestId != null;
			if (authenticated)
			{
				id = s_TestId;
				userName = s_TestName;
			}
			if (callback != null)
				callback(authenticated);
		}
	}

	public class Local : ISocialPlatform
	{
		private readonly LocalUser m_LocalUser = new LocalUser();

		public ILocalUser localUser
		{
			get { return m_LocalUser; }
		}
	}
}

namespace UnityEngine
{
	public static class Social
	{
		private static ISocialPlatform s_Active;

		public static ISocialPlatform Active
		{
			get { return s_Active ?? (s_Active = new Local()); }
			set { s_Active = value; }
		}

		public static ILocalUser localUser
		{
			get { return Active.localUser; }
		}
	}
}
