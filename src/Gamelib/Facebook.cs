/*
 * Wraps the Facebook Unity SDK's static FB API in a component for login, profile queries and
 * canvas payments. Init must be run as a coroutine first: it initializes or activates the SDK,
 * waits briefly for an existing session, and can open the login dialog. Graph requests for the
 * profile picture and profile fields pass their data to callbacks only when the call succeeds.
 * Payments go through BuyProductId, CheckReceipt and ConfirmPendingPurchase. Each returns without
 * doing anything when the user is not logged in.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;

namespace Gamelib
{
	/// <summary>
	/// Facebookログイン・Facebook課金処理
	/// </summary>
	public
	class Facebook : MonoBehaviour
	{
		public delegate void
		OnResult(string url);
		public delegate void
		OnProfile(string name,string email,string gender,string age);

		private bool
		m_WaitResult = false;

		/// <summary>
		/// The coroutine finishes in one of three ways: the session is found, the timeout runs out
		/// with no popup requested, or the login dialog's callback has returned. The timeout is
		/// measured in real seconds, so the default of 1.0f waits about one second for a cached
		/// login.
		/// </summary>
		public
		IEnumerator Init(bool openloginpopup,OnResult failfunc = null,float timeout = 1.0f)
		{
			if(FB.IsInitialized == false )
			{
				// No init callback is passed, so readiness is found by polling FB.IsInitialized
				// once per frame below.
				FB.Init(null,null,null);

				while (FB.IsInitialized == false )
				{
					yield return new WaitForEndOfFrame();
				}
			}
			else
			{
				// When the SDK is already initialized, an app activation is logged instead of
				// initializing again.
				FB.ActivateApp();
			}
				float
				time = Time.realtimeSinceStartup;
				// Time.realtimeSinceStartup keeps this wait independent of Time.timeScale.
				while( FB.IsLoggedIn == false && Time.realtimeSinceStartup - time < timeout  )
				{
					yield return new WaitForEndOfFrame();
				}

				if (FB.IsLoggedIn == false && openloginpopup == true)
				{
					// The login callback clears this flag, and the loop below keeps the coroutine
					// alive until then. failfunc runs only for a non-empty error, so a login that
					// ends without an error returns silently.
					m_WaitResult = true;
					FB.LogInWithReadPermissions(new List<string>(){"public_profile","email"},delegate(ILoginResult result) {
						m_WaitResult = false;
						if(string.IsNullOrEmpty(result.Error) == false  && failfunc != null)
						{
							failfunc(result.Error);
						}
					});

					while(m_WaitResult == true)
					{
						yield return new WaitForEndOfFrame();
					}
				}
		}

		public
		void RequestProfileImage(OnResult func)
		{
			// With redirect=false the Graph API returns JSON whose data.url holds the picture
			// address instead of the image itself. Nothing is called back on an error or a cancel.
			FB.API("/me/picture?redirect=false", HttpMethod.GET, delegate(IGraphResult result)
			       {
					if (string.IsNullOrEmpty(result.Error) && !result.Cancelled)
					{
						var userdata = result.ResultDictionary["data"] as IDictionary ;
						string url = userdata["url"] as string;
						func(url);
					}
			});
		}
		public
		void RequestProfile(OnProfile _onprofile)
		{
			FB.API("/me?fields=email,gender,name,age_range", HttpMethod.GET, delegate(IGraphResult result)
			       {
					if (string.IsNullOrEmpty(result.Error) && !result.Cancelled)
					{
						var user_data = result.ResultDictionary as IDictionary ;
						// Any of email, gender or name missing from the response is passed on as
						// an empty string.
						string email = user_data.Contains("email") == true ? user_data["email"] as string : string.Empty;
						string gender = user_data.Contains("gender") == true ?  user_data["gender"] as string : string.Empty;
						string name = user_data.Contains("name") == true ?  user_data["name"] as string : string.Empty;

						// The age text is built as "min,max". For example, min 21 with no max
						// gives "21,". If age_range is not a dictionary, an empty string is
						// passed.
						var age = user_data["age_range"] as IDictionary ;
						string agestring = string.Empty;
						if(age != null)
						{
							if(age.Contains("min"))
							{
								agestring = age["min"].ToString();
							}
							agestring += ",";
							if(age.Contains("max"))
							{
								agestring += age["max"].ToString();
							}
						}

						_onprofile(name,email,gender,agestring);
					}
				});
		}
		/// <summary>
		/// Gets a value indicating whether this <see cref="Facebook"/> is initialized.
		/// </summary>
		/// <value><c>true</c> if is initialized; otherwise, <c>false</c>.</value>
		public
		bool IsInitialized
		{
			get	{	return FB.IsInitialized;		}
		}

		/// <summary>
		/// Gets a value indicating whether this <see cref="Facebook"/> is logged in.
		/// </summary>
		/// <value><c>true</c> if is logged in; otherwise, <c>false</c>.</value>
		public
		bool IsLoggedIn
		{
			get
			{
				// Checks initialization first, so it reports false before the SDK is ready.
				return FB.IsInitialized == true && FB.IsLoggedIn == true ? true : false;
			}
		}

		public string UserId
		{
			get
			{
				// Returns null both when logged out and when no current access token exists.
				if(IsLoggedIn == false) return null;
				if(AccessToken.CurrentAccessToken == null) return null;
				return AccessToken.CurrentAccessToken.UserId;
			}
		}

		/// <summary>
		/// Buys the product identifier.
		/// </summary>
		/// <param name="productId">Product identifier.</param>
		/// <param name="func">Func.</param>
		public
		void BuyProductId(string productId,OnResult func)
		{
			if(IsLoggedIn == false )
				return;

			// func is called in every outcome: with the signed_request on success, and with null
			// when the result is null or carries an error, so the caller can always continue.
			FB.Canvas.PayWithProductId(productId,"purchaseiap",null,null,delegate(IPayResult result) {
				if(result != null && string.IsNullOrEmpty(result.Error) == true)
				{
					var dict = result.ResultDictionary;
					var payment_id = dict["payment_id"] as string;
					var amount = dict["amount"] as string;
					var currency = dict["currency"] as string;
					var quantity = dict["quantity"] as string;
					var status = dict["status"] as string;
					var purchase_token = dict["purchase_token"] as string;
					var app_id = dict["app_id"] as string;
					var product_id = dict["product_id"] as string;
					var purchase_time = dict["purchase_time"] as string;
					var signed_request = dict["signed_request"] as string;

					func(signed_request);
				}
				else
				{
					func(null);
				}
				});
		}

		/// <summary>
		/// Checks the receipt.
		/// </summary>
		/// <param name="func">Func.</param>
		public
		void CheckReceipt(OnResult func)
		{
			if(IsLoggedIn == false )
				return;
			// The current access token is appended to the query. func is invoked once per purchase
			// entry in data, and not at all if the response has no data key.
			FB.API("/app/purchases?" +"access_token=" + AccessToken.CurrentAccessToken.TokenString, global::Facebook.Unity.HttpMethod.GET, delegate( IGraphResult result ) {

				if(result.ResultDictionary.ContainsKey("data") == true)
				{
					var loaddata = (List<object>)result.ResultDictionary["data"];
					for(int i=0;i<loaddata.Count;i++)
					{
						var data = loaddata[i] as Dictionary<string, object> ;

						func(data["signed_request"] as string);
					}
				}
			});
		}

		/// <summary>
		/// Confirms the pending purchase.
		/// </summary>
		/// <param name="purchasetoken">Purchasetoken.</param>
		public
		void ConfirmPendingPurchase(string purchasetoken)
		{
			if(IsLoggedIn == false )
				return;

			// Consumes the purchase identified by the token through a POST. The response is
			// ignored.
			FB.API("/" +purchasetoken+ "/consume?" +"access_token=" + AccessToken.CurrentAccessToken.TokenString, global::Facebook.Unity.HttpMethod.POST, delegate( IGraphResult permResult ) {
			});
		}

		public
		void LogOut()
		{
			FB.LogOut();
		}

		public
		void PurchaseLog(float priceAmount,string priceCurrency,string packageName)
		{
			var
			dic = new Dictionary<string,object>();
			// The package name is logged as the single custom parameter of the purchase event.
			dic["mygame_packagename"] = packageName;

			FB.LogPurchase(priceAmount, priceCurrency,dic);
		}

	}
}
