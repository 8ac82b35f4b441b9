// Stand-in for Google Play Games for Unity (GooglePlayGames): PlayGamesPlatform and
// PlayGamesClientConfiguration.Builder. Activating it makes it Social.Active; its local user is
// never signed in (UnityEngine.SocialPlatforms.LocalUser) unless a test's own call sets one.
using UnityEngine;
using UnityEngine.SocialPlatforms;
using GooglePlayGames.BasicApi;

namespace GooglePlayGames.BasicApi
{
	public struct PlayGamesClientConfiguration
	{
		public static readonly PlayGamesClientConfiguration DefaultConfiguration = new Builder().Build();

		public class Builder
		{
			public PlayGamesClientConfiguration Build()
			{
				return new PlayGamesClientConfiguration();
			}
		}
	}
}

namespace GooglePlayGames
{
	public class PlayGamesPlatform : ISocialPlatform
	{
		private static PlayGamesPlatform s_Instance;
		private static PlayGamesClientConfiguration s_Configuration = PlayGamesClientConfiguration.DefaultConfiguration;

		private readonly LocalUser m_LocalUser = new LocalUser();

		public static PlayGamesPlatform Instance
		{
			get { return s_Instance ?? (s_Instance = new PlayGamesPlatform()); }
		}

		public static void InitializeInstance(PlayGamesClientConfiguration configuration)
		{
			s_Configuration = configuration;
		}

		public static PlayGamesPlatform Activate()
		{
			Social.Active = Instance;
			return Instance;
		}

		public ILocalUser localUser
		{
			get { return m_LocalUser; }
		}
	}
}
