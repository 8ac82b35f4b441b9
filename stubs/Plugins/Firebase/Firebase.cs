// Stand-in for Firebase for Unity: Firebase.Analytics (FirebaseAnalytics, Parameter) accepts and
// drops events; Firebase.Messaging (FirebaseMessaging) takes handlers and never raises them.
using System;

namespace Firebase.Analytics
{
	public class Parameter
	{
		public string Name { get; private set; }
		public object Value { get; private set; }

		public Parameter(string parameterName, string parameterValue)
		{
			Name = parameterName;
			Value = parameterValue;
		}

		public Parameter(string parameterName, long parameterValue)
		{
			Name = parameterName;
			Value = parameterValue;
		}

		public Parameter(string parameterName, double parameterValue)
		{
			Name = parameterName;
			Value = parameterValue;
		}
	}

	public static class FirebaseAnalytics
	{
		/// <summary>
		/// The real FirebaseAnalytics also has LogEvent overloads that take one parameter name and
		/// value directly; only this params form exists here.
		/// </summary>
		public static void LogEvent(string name, params Parameter[] parameters)
		{
		}
	}
}

namespace Firebase.Messaging
{
	public class FirebaseMessage
	{
		public string From { get; set; }
	}

	public class TokenReceivedEventArgs : EventArgs
	{
		public string Token { get; private set; }

		public TokenReceivedEventArgs(string token)
		{
			Token = token;
		}
	}

	public class MessageReceivedEventArgs : EventArgs
	{
		public FirebaseMessage Message { get; private set; }

		public MessageReceivedEventArgs(FirebaseMessage message)
		{
			Message = message;
		}
	}

	public static class FirebaseMessaging
	{
		public static event EventHandler<TokenReceivedEventArgs> TokenReceived;
		public static event EventHandler<MessageReceivedEventArgs> MessageReceived;
	}
}
