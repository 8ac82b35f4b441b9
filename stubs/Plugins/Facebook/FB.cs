// Stand-in for the Facebook Unity SDK (Facebook.Unity): FB, AccessToken and the result types.
// No Facebook here: Init succeeds at once, login is cancelled, Graph API calls and payments fail,
// events are dropped. Only a test's own call (FB.SetTestUser) makes a user logged in.
using System.Collections.Generic;

namespace Facebook.Unity
{
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod
	{
		GET,
		POST,
		DELETE,
	}

	public interface IResult
	{
		string Error { get; }
		IDictionary<string, object> ResultDictionary { get; }
		string RawResult { get; }
		bool Cancelled { get; }
	}

	public interface ILoginResult : IResult
	{
		AccessToken AccessToken { get; }
	}

	public interface IGraphResult : IResult
	{
	}

	public interface IPayResult : IResult
	{
	}

	/// The one result type every call hands back.
	public class FBResult : ILoginResult, IGraphResult, IPayResult
	{
		public string Error { get; set; }
		public IDictionary<string, object> ResultDictionary { get; set; } = new Dictionary<string, object>();
		public string RawResult { get; set; } = string.Empty;
		public bool Cancelled { get; set; }
		public AccessToken AccessToken { get; set; }

		public override string ToString()
		{
			return "Error: " + Error + " Cancelled: " + Cancelled + " Raw: " + RawResult;
		}
	}

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; internal set; }

		public string TokenString { get; private set; }
		public string UserId { get; private set; }

		public AccessToken(string tokenString, string userId)
		{
			TokenString = tokenString;
			UserId = userId;
		}
	}

	public static class FB
	{
		private static AccessToken s_TestUser;

		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn
		{
			get { return AccessToken.CurrentAccessToken != null; }
		}

		/// Test hook (never called by the game): the next login succeeds as this user; null clears it.
		public static void SetTestUser(string userId, string tokenString)
		{
			s_TestUser = userId == null ? null : new AccessToken(tokenString, userId);
			if (userId == null)
				AccessToken.CurrentAccessToken = null;
		}

		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			IsInitialized = true;
			if (onInitComplete != null)
				onInitComplete();
		}

		public static void ActivateApp()
		{
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			FBResult result = new FBResult();
			if (s_TestUser != null)
			{
				AccessToken.CurrentAccessToken = s_TestUser;
				result.AccessToken = s_TestUser;
			}
			else
			{
				// Nobody can log in here: answered as a closed login dialog.
				result.Cancelled = true;
			}
			if (callback != null)
				callback(result);
		}

		public static void LogOut()
		{
			AccessToken.CurrentAccessToken = null;
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
		{
			if (callback != null)
				callback(new FBResult { Error = "Facebook Graph API is not reachable" });
		}

		public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null)
		{
		}

		public static class Canvas
		{
			public static void Pay(string product, string action = "purchaseitem", int quantity = 1, int? quantityMin = null, int? quantityMax = null, string requestId = null, string pricepointId = null, string testCurrency = null, FacebookDelegate<IPayResult> callback = null)
			{
				Unpaid(callback);
			}

			public static void PayWithProductId(string productId, string action = "purchaseiap", string developerPayload = null, string testCurrency = null, FacebookDelegate<IPayResult> callback = null)
			{
				Unpaid(callback);
			}

			private static void Unpaid(FacebookDelegate<IPayResult> callback)
			{
				if (callback != null)
					callback(new FBResult { Error = "Facebook payments are not available" });
			}
		}
	}
}
