using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using System;
using Amazon.CognitoSync.SyncManager;
using Facebook.Unity;
using Google;
using System.Threading.Tasks;
using System.Security.Cryptography;
using System.Text;

using Amazon.Runtime;
using Amazon.CognitoIdentity;
using Amazon.CognitoIdentity.Model;
using Amazon;
using com.guywald.examples.unity.awsv4signer.AWSSigners;
using Newtonsoft.Json;


namespace EllaLor
{		
	/// <summary>
	/// Holds the login state and the temporary credentials that every request builder reads. The
	/// public fields are written by the login and Cognito callbacks, so awsKey, awsSecret and
	/// awsToken are still null for any request sent before CognitoGetCredentialsCallback has
	/// succeeded once.
	/// </summary>
	public class SyncManager : MonoBehaviour 
	{	
		// reference
		private MainManager _mm;		
		/// <summary>
		/// On first use it looks up the GameObject tagged MainManager and caches that component.
		/// Unity's overloaded == also treats a destroyed object as null, so the lookup runs again
		/// after the cached one is destroyed. If no object has the tag, GetComponent is called on
		/// null and throws.
		/// </summary>
		public MainManager mm{
			get
			{
				if(_mm == null)
					_mm = GameObject.FindGameObjectWithTag("MainManager").GetComponent<MainManager>();
				return _mm;
			}
		}
		
		/// <summary>
		/// Host for BuildPath, which serves the identity, player, unit, item, formation, reward,
		/// doonaitem and transaction routes. For example, "api-gateway.example" with stage "prod"
		/// and suffix "player" becomes "api-gateway.example/prod/player".
		/// </summary>
		private string apiGatewayUrl = "api-gateway.example";
		/// <summary>
		/// Host for BuildPath2, which serves the shop, chest, leaderboard and arena routes. The
		/// requests sent to it are still signed with apiGatewayRegion.
		/// </summary>
		private string apiGatewayUrl2 = "api-gateway2.example";
		/// <summary>
		/// Read once, by CognitoInit, when the credentials object is built. This is why Init must
		/// apply its dev override before it calls CognitoInit.
		/// </summary>
		private string cognitoPoolId = "<COGNITO_IDENTITY_POOL_ID>";
		private string facebookAppId = "<FACEBOOK_APP_ID>";
		/// <summary>
		/// Second segment of every request path, set to "prod" here or to "dev" by Init. BuildPath
		/// and BuildPath2 both insert it between the host and the route.
		/// </summary>
		private string stage = "prod";
		/// <summary>
		/// Region used only to build the Cognito credentials object.
		/// </summary>
		private string cognitoRegion = "ap-northeast-2";
		/// <summary>
		/// Region passed to every AWS4SignerForPOST, for both hosts. A gateway in a different
		/// region would reject the signatures.
		/// </summary>
		private string apiGatewayRegion = "ap-northeast-2";
		/// <summary>
		/// Used only when InitGoogle has to build a GoogleSignInConfiguration itself.
		/// </summary>
		private string webClientId = "<GOOGLE_WEB_CLIENT_ID>";

		// dev dynamo db set
		public bool isDevMode = false;

		// awscloud
		
		public CognitoAWSCredentials credentials;
		/// <summary>
		/// Last credential set returned by a Cognito callback. Its three parts are also copied into
		/// awsKey, awsSecret and awsToken, which the request methods read.
		/// </summary>
		private ImmutableCredentials immutableCredentials;
		/// <summary>
		/// Local time of the last successful credential fetch. It keeps the default DateTime value
		/// until CognitoGetCredentialsCallback succeeds.
		/// </summary>
		public DateTime lastGetCredentialTime = new DateTime();
		/// <summary>
		/// Cleared by both Cognito Sync callbacks when a sync attempt ends, whether it worked or
		/// not.
		/// </summary>
		private bool sync;	
		/// <summary>
		/// Access key that every ComputeSignature call signs with. It is replaced on each
		/// successful credential fetch.
		/// </summary>
		public string awsKey;
		/// <summary>
		/// Secret key paired with awsKey in every signature.
		/// </summary>
		public string awsSecret;
		/// <summary>
		/// Session token. It goes into each request's X-Amz-Security-Token header and, for most
		/// routes, into the JSON body as well.
		/// </summary>
		public string awsToken;

		// social login
		public LoginType loginType = LoginType.none;
		/// <summary>
		/// isFBLoggedIn is set only by FBLoginHandleResult. A session restored through
		/// CheckFBSession logs in to Cognito without changing it.
		/// </summary>
		[Header("Facebook")]
		public bool isFBLoggedIn = false;
		/// <summary>
		/// Copied from the current Facebook access token on a restored session and on an explicit
		/// login.
		/// </summary>
		public string facebookToken;
		/// <summary>
		/// Set on Facebook login and set to empty on Google login. PutPlayer sends whatever it
		/// holds when the player record is created.
		/// </summary>
		public string facebookUserId;
		[Header("Google")]
		public bool isGGLoggedIn = false;
		/// <summary>
		/// Google ID token that is handed to Cognito under the accounts.google.com login key.
		/// </summary>
		public string googleIdToken;
		/// <summary>
		/// Set on Google login and set to empty on Facebook login, so at most one provider id is
		/// non-empty when PutPlayer runs.
		/// </summary>
		public string googleUserId;
		/// <summary>
		/// Public, so it can be assigned before InitGoogle runs. In that case InitGoogle neither
		/// builds a configuration nor assigns GoogleSignIn.Configuration.
		/// </summary>
		public GoogleSignInConfiguration configuration;	
		
		/// <summary>
		/// The one instance that Awake keeps; any later copy destroys itself.
		/// </summary>
		private static SyncManager _instance;
		/// <summary>
		/// Lazy accessor for code that runs before this object's Awake.
		/// </summary>
		public static SyncManager Instance
		{
			// If Awake has not run yet, it searches the scene for a SyncManager and marks it to
			// survive scene loads. A scene without one makes _instance.gameObject throw.
			get
			{
				if(_instance == null)
				{
					_instance = (SyncManager) FindObjectOfType( typeof(SyncManager));
					DontDestroyOnLoad( _instance.gameObject );
				}
				return _instance;
			}
		}

		/// <summary>
		/// The first SyncManager to wake becomes the singleton and survives scene changes. That
		/// matters because the request coroutines run on this component and would stop if it were
		/// destroyed.
		/// </summary>
		void Awake()
		{
			if(_instance == null)
			{
				DontDestroyOnLoad( this.gameObject );
				_instance = this;
			}
			else if( _instance != this )
			{
				// A second copy, for example one placed in a scene that is loaded again later,
				// removes its whole GameObject so only one set of credentials exists.
				Destroy( this.gameObject );
			}
		}

		private void Update()
		{
		}

		// normal purpose
		public void Init()
		{
			// Must be called before AuthInit or any request, since every login and request method
			// dereferences credentials, which CognitoInit creates.
			UnityEngine.Debug.Log("SyncManager.Init()");
			
			// In dev mode the hosts, pool id, app id and stage are all swapped before CognitoInit
			// reads them. Afterwards BuildPath yields, for example,
			// "dev-api-gateway.example/dev/player".
			if(isDevMode)
			{
				// dev env gateway url
				apiGatewayUrl = "dev-api-gateway.example";
				apiGatewayUrl2 = "dev-api-gateway2.example";
				cognitoPoolId = "<DEV_COGNITO_IDENTITY_POOL_ID>";
				facebookAppId = "<DEV_FACEBOOK_APP_ID>";
				stage = "dev";
			}			
			// Runs last, so the credentials object is bound to whichever pool id is now in effect.
			CognitoInit();
		}

		/// <summary>
		/// Facebook starts first. Its session check reads the Google auto-login flag to decide
		/// whether to enable the login buttons, while Google's silent sign-in is started here
		/// afterwards.
		/// </summary>
		public void AuthInit()
		{
			InitFacebook();
			InitGoogle();
		}

		/// <summary>
		/// Prepares the AWS SDK for Unity and creates an unauthenticated credentials object. Logins
		/// are attached later by CognitoLoginWithFacebook or CognitoLoginWithGoogle.
		/// </summary>
		private void CognitoInit()
		{
			// The AWS SDK for Unity needs a host GameObject for its main-thread work. Attaching it
			// to this persistent object keeps it alive across scenes.
			Amazon.UnityInitializer.AttachToGameObject(this.gameObject);

			// Makes the AWS SDK send its own HTTP calls through UnityWebRequest.
			Amazon.AWSConfigs.HttpClient = Amazon.AWSConfigs.HttpClientOption.UnityWebRequest;
				
			// Each call to Init builds a new credentials object, which discards any logins
			// attached to the previous one.
			credentials = new CognitoAWSCredentials(
			   	cognitoPoolId, // Identity Pool ID
			   	Amazon.RegionEndpoint.GetBySystemName(cognitoRegion) // Region
			);		
		}

		/// <summary>
		/// Configures Google Sign-In once and, if the player chose auto-login earlier, tries a
		/// silent sign-in whose result goes through the same handler as a button press.
		/// </summary>
		private void InitGoogle()
		{
			// Only the first call builds and installs the configuration, so repeated AuthInit
			// calls leave it as it is.
			if (configuration == null) 
			{
				configuration = new GoogleSignInConfiguration
				{
					WebClientId = webClientId,
					RequestIdToken = true,
					RequestEmail = true,
					UseGameSignIn = false
				};
			
				// The static configuration must be set before DefaultInstance is used for sign-in.
				GoogleSignIn.Configuration = configuration;
			}
			
			// The flag is set to true after a successful Google login and to false after a failed
			// or cancelled one. A player who cancelled once is therefore not signed in silently at
			// the next start.
			if(GameManager.Instance.GetGoogleAutoLogin())
			{
				GoogleSignIn.DefaultInstance.SignInSilently()
					.ContinueWith(GGLoginHandleResult);
			}
		}

		/// <summary>
		/// Interactive Google sign-in. The result arrives later through GGLoginHandleResult.
		/// </summary>
		public void GGLogin()
		{
			GoogleSignIn.DefaultInstance.SignIn().ContinueWith(
				  GGLoginHandleResult);
		}

		/// <summary>
		/// Handles both silent and interactive Google sign-in. A fault or cancel resets the login
		/// UI and turns auto-login off; a success turns it on and continues to the Cognito login.
		/// </summary>
		internal void GGLoginHandleResult(Task<GoogleSignInUser> task) 
		{
			if (task.IsFaulted) 
				{
					isGGLoggedIn= false;
					// Only the first inner exception is reported, and it is read as a
					// GoogleSignIn.SignInException for its Status. The using block disposes the
					// enumerator.
					using (IEnumerator<Exception> enumerator =
							task.Exception.InnerExceptions.GetEnumerator()) {
							if (enumerator.MoveNext()) {
								GoogleSignIn.SignInException error =
										(GoogleSignIn.SignInException)enumerator.Current;
							UnityEngine.Debug.Log("Got Error: " + error.Status + "|" + error.Message + "|" + error.ToString());		
							mm.mum.Log("Got Error: " + error.Status + "|" + error.Message + "|" + error.ToString());		
							} else {
								UnityEngine.Debug.Log("Got Unexpected Exception?!?" + task.Exception);				
								mm.mum.Log("Got Unexpected Exception?!?" + task.Exception);				
							}
						}
					// Both provider buttons are re-enabled and the processing overlay is hidden,
					// so the player can try either provider again.
					mm.mum.button_facebooklogin.interactable = true;
					mm.mum.button_googlelogin.interactable = true;
					mm.mum.processingOverUI.HideOverUIPanel(true);
					// Turning auto-login off means the next InitGoogle will not call
					// SignInSilently.
					GameManager.Instance.SetGoogleAutoLogin(false);
				} 
				else if (task.IsCanceled) 
				{
					isGGLoggedIn= false;
					UnityEngine.Debug.Log("Canceled");
					mm.mum.Log("Canceled");	
					mm.mum.button_facebooklogin.interactable = true;
					mm.mum.button_googlelogin.interactable = true;
					mm.mum.processingOverUI.HideOverUIPanel(true);
					GameManager.Instance.SetGoogleAutoLogin(false);
			} 
			else 
			{	
				// Auto-login is saved before the Cognito exchange starts, so it stays on even if
				// that exchange fails later.
				GameManager.Instance.SetGoogleAutoLogin(true);
				isGGLoggedIn= true;
				// The account email is passed as socialName, so for Google the player's social
				// name is the email address.
				GoogleLoggedInHandler(task.Result.IdToken, task.Result.UserId, task.Result.Email);
			}
		}

		/// <summary>
		/// Initializes the Facebook SDK once. On later calls the SDK is already initialized, so it
		/// goes straight to the session check.
		/// </summary>
		private void InitFacebook()
		{
			mm.mum.Log("InitFacebook()");
			if (!FB.IsInitialized) 
				{
					// FBInitCallback runs when initialization finishes, and FBOnHideUnity runs
					// when the SDK's overlay takes or returns focus.
					FB.Init(facebookAppId, null, true, true, true, false, true, null, "en_US", FBOnHideUnity, FBInitCallback);
				}
			else
			{
				CheckFBSession();
			}
		}

		/// <summary>
		/// Freezes scaled game time while the Facebook overlay hides the game and restores it when
		/// the game is shown again.
		/// </summary>
		private void FBOnHideUnity(bool isGameShown)
		{
			Debug.Log("MainManager.FBOnHideUnity(" + isGameShown + ")");
			// A timeScale of 0 stops every scaled-time update and animation, and 1 returns to
			// normal speed.
			if (!isGameShown) {
				// Pause the game - we will need to hide
				Time.timeScale = 0;
			} else {
				// Resume the game - we're getting focus again
				Time.timeScale = 1;
			}
		}

		/// <summary>
		/// Called by FB.Init. When initialization worked, it moves on to the session check;
		/// otherwise it only logs.
		/// </summary>
		private void FBInitCallback()
		{
			mm.mum.Log("FBInitCallback()");
			{
				// initialzed and logged in
				if(FB.IsInitialized)  
				{
					mm.mum.Log("FB is initialzed(normal)");
					CheckFBSession();
					
				}
				else 
				{
					mm.mum.Log("FB is not initialzed");
					UnityEngine.Debug.Log("Failed to Initialize the Facebook SDK");
				}
			}
		}

		/// <summary>
		/// With no live Facebook session, it enables the login buttons unless Google auto-login is
		/// pending. With a live session, it logs in to Cognito with the stored token without
		/// showing a dialog.
		/// </summary>
		private void CheckFBSession()
		{
			// Records an app activation with Facebook each time a session is checked.
			FB.ActivateApp();
			if (!FB.IsLoggedIn) 
			{
				mm.mum.Log("FB session is not live(normal)");
				MainUIManager mui = GameObject.FindGameObjectWithTag("MainUIManager").GetComponent<MainUIManager>();			
				// While Google auto-login is on, the buttons stay disabled, because the silent
				// Google sign-in in InitGoogle may still sign the player in.
				if(!GameManager.Instance.GetGoogleAutoLogin())
				{
					mui.button_facebooklogin.interactable = true;
					mui.button_googlelogin.interactable = true;
				}
			} 
			else 
			{
				mm.mum.Log("FB session is live");	
				// CognitoLoginWithFacebook uses its arguments rather than the fields, so the field
				// assignments below may come after it.
				CognitoLoginWithFacebook(AccessToken.CurrentAccessToken.TokenString, AccessToken.CurrentAccessToken.UserId);
				facebookToken = AccessToken.CurrentAccessToken.TokenString;
				facebookUserId = AccessToken.CurrentAccessToken.UserId;
				// Clearing the Google id makes this a Facebook-only account for any later
				// PutPlayer.
				googleUserId = string.Empty;
				loginType = LoginType.facebook;

				// Requests first_name and email in parallel with the Cognito exchange.
				// NameCallback may therefore set socialName before or after GetPlayer runs.
				FB.API("me?fields=first_name,email", HttpMethod.GET,  this.NameCallback); 			
			}
		}

		/// <summary>
		/// Starts the interactive Facebook login with the profile, email and friends read
		/// permissions.
		/// </summary>
		public void FBLogin()
		{
			mm.mum.Log("FBLogin()");			
			var permissions = new List<string>() {"public_profile", "email", "user_friends"};
			
			// The login result is handled in FBLoginHandleResult.
			FB.LogInWithReadPermissions(permissions, this.FBLoginHandleResult);			
		}

		/// <summary>
		/// Sorts the login result into null, error, cancel, success and empty response, checked in
		/// that order. Only a non-empty RawResult with no error and no cancel counts as a success.
		/// </summary>
		private void FBLoginHandleResult(ILoginResult result)
		{
			mm.mum.Log("FBLoginHandleResult()");
			// Every failure branch sets isFBLoggedIn to false and hides the processing overlay.
			if (result == null) 
			{
				isFBLoggedIn= false;
				UnityEngine.Debug.Log("FB Login Null Response");
				mm.mum.processingOverUI.HideOverUIPanel(true);
			}
			// handle error thrown by Facebook Login API
			else if (!string.IsNullOrEmpty (result.Error)) 
			{
				isFBLoggedIn= false;
				UnityEngine.Debug.Log(string.Format("FB Login Error: {0}", result.Error));	
				mm.mum.processingOverUI.HideOverUIPanel(true);
			} 
			else if (result.Cancelled)
			{
				isFBLoggedIn= false;
				UnityEngine.Debug.Log("FB Login Canceled. " + result.RawResult);	
				mm.mum.processingOverUI.HideOverUIPanel(true);
			} 
			else if (!string.IsNullOrEmpty (result.RawResult)) 
			{		
				// On success the token and user id are read from AccessToken.CurrentAccessToken
				// rather than from the result object.
				isFBLoggedIn= true;
				FacebookLoggedInHandler(AccessToken.CurrentAccessToken.TokenString, AccessToken.CurrentAccessToken.UserId);					
			}
			else 
			{
				// A result with no error, no cancel and an empty RawResult ends up here.
				isFBLoggedIn= false;
				UnityEngine.Debug.Log("FB Login Empty Response");
				mm.mum.processingOverUI.HideOverUIPanel(true);
			}		
		}

		/// <summary>
		/// Stores the Google identity, marks the login type, and starts the Cognito exchange with
		/// the ID token.
		/// </summary>
		private void GoogleLoggedInHandler(string token, string id, string socialName)
		{
			mm.mum.Log("GoogleLoggedInHandler()");			
			googleIdToken = token;
			googleUserId = id;
			// Clearing the Facebook id keeps only one provider id set, which PutPlayer sends with
			// the new player.
			facebookUserId = string.Empty;
			loginType = LoginType.google;
			PlayerManager.Instance.socialName = socialName;

			// Logs only whether a token arrived, never the token itself.
			mm.mum.Log("googleIdToken : " + (string.IsNullOrEmpty(googleIdToken) ? "(none)" : "(received)"));
			mm.mum.Log("googleUserId : " + googleUserId);
			mm.mum.Log("socialName : " + socialName);

			// Continues to CognitoLoginWithGoogle, whose callback leads to GetIdentity.
			CognitoLoginWithGoogle(token, id);
		}

		/// <summary>
		/// Facebook counterpart of GoogleLoggedInHandler. It also fetches the profile fields, since
		/// Facebook does not return an email with the login result.
		/// </summary>
		private void FacebookLoggedInHandler(string token, string id)
		{
			mm.mum.Log("FacebookLoggedInHandler()");	
			facebookToken = token;
			facebookUserId = id;
			// Clearing the Google id makes the Facebook id the only provider id that PutPlayer
			// will send.
			googleUserId = string.Empty;
			loginType = LoginType.facebook;

			// The profile request and the Cognito login below run independently, and neither waits
			// for the other.
			FB.API("me?fields=first_name,email", HttpMethod.GET, this.NameCallback);	

			CognitoLoginWithFacebook(facebookToken, facebookUserId);
		}
	
		/// <summary>
		/// Sets socialName from the Graph API reply. The email wins if present, first_name is used
		/// otherwise, and socialName is left unchanged when neither key exists.
		/// </summary>
		private void NameCallback(IGraphResult result)
		{
			IDictionary<string, object> data = result.ResultDictionary;
			string email;
			// Utilities.TryGetValue looks up the key in ResultDictionary and reports whether it
			// was found.
			if(Utilities.TryGetValue(result.ResultDictionary, "email", out email))
			{
				PlayerManager.Instance.socialName = email;
			}
			else
			{
				// Reached only when the reply has no email, for example when the player did not
				// grant the email permission.
				string firstName;
				if(Utilities.TryGetValue(result.ResultDictionary, "first_name", out firstName))
				{
					PlayerManager.Instance.socialName = firstName;
				}				
			}
		}
		
		/// <summary>
		/// Does the same as the success branch of CognitoGetCredentialsCallback, storing the three
		/// credential parts, but it does not call GetIdentity or update lastGetCredentialTime.
		/// </summary>
		private void CognitoRefreshCredentialsCallback(AmazonCognitoIdentityResult<ImmutableCredentials> result)
		{
			if (result.Exception == null) 
			{
				immutableCredentials = result.Response;
				string identityId = credentials.GetIdentityId();	
				awsKey = immutableCredentials.AccessKey;
				awsSecret = immutableCredentials.SecretKey;
				awsToken = immutableCredentials.Token;
			} 
			else 
			{
				UnityEngine.Debug.Log(result.Exception);
			}
		}

		/// <summary>
		/// Makes Facebook the only login on the credentials object and asks Cognito for new
		/// temporary credentials. The result arrives in CognitoGetCredentialsCallback.
		/// </summary>
		public void CognitoLoginWithFacebook(string token, string id)
		{
			mm.mum.Log("MainManager.CognitoLoginWithFacebook(" + id + ")");	
			// Clear drops cached credentials, so the next GetCredentialsAsync fetches new ones for
			// the new login.
			credentials.Clear();
			// The Google login is removed, so a player who switches provider is not linked to both
			// logins at once. The provider keys are Cognito's standard names for Facebook and
			// Google.
			credentials.RemoveLogin("accounts.google.com");
			credentials.AddLogin("graph.facebook.com", token);
			credentials.GetCredentialsAsync(CognitoGetCredentialsCallback);			
		}		

		/// <summary>
		/// Mirror of CognitoLoginWithFacebook. It drops any Facebook login, attaches the Google ID
		/// token, and fetches new credentials.
		/// </summary>
		public void CognitoLoginWithGoogle(string token, string id)
		{
			mm.mum.Log("MainManager.CognitoLoginWithGoogle(" + id + ")");
			credentials.Clear();
			credentials.RemoveLogin("graph.facebook.com");
			credentials.AddLogin("accounts.google.com", token);
			credentials.GetCredentialsAsync(CognitoGetCredentialsCallback);
		}

		/// <summary>
		/// The only path from a successful login into the game. It stores the credentials for
		/// request signing and asks the backend for this Cognito identity's record.
		/// </summary>
		private void CognitoGetCredentialsCallback(AmazonCognitoIdentityResult<ImmutableCredentials> result)
		{
			mm.mum.Log("MainManager.CognitoGetCredentialsCallback()");
			if (result.Exception == null) 
			{
				// Every call to AmazonCognitoIdentity will return a unique
				// credentials object. To avoid "Too many requests", we must
				// clone a single credential throughout operations
				immutableCredentials = result.Response;
				// The identity id is read after the credentials arrive, since it is resolved
				// during that fetch.
				string identityId = credentials.GetIdentityId();	

				// These fields are what every later request signs with, so they must be set before
				// GetIdentity builds its request.
				awsKey = immutableCredentials.AccessKey;
				awsSecret = immutableCredentials.SecretKey;
				awsToken = immutableCredentials.Token;
		
				// Passes the same values explicitly. GetIdentity builds its own request from its
				// parameters.
				GetIdentity(
					immutableCredentials.AccessKey, 
					immutableCredentials.SecretKey, 
					immutableCredentials.Token,
					identityId);
	
				lastGetCredentialTime = System.DateTime.Now; // 마지막 Credential 받아온 시간 저장	
			} 
			else 
			{
				UnityEngine.Debug.Log("result.Exception : ");
				UnityEngine.Debug.Log(result.Exception);
				// On failure the login buttons come back and the overlay is hidden, so the player
				// can retry with either provider.
				mm.mum.button_facebooklogin.interactable = true;
				mm.mum.button_googlelogin.interactable = true;
				mm.mum.processingOverUI.HideOverUIPanel(true);
			}
		}

		/// <summary>
		/// Registers or looks up the Cognito identity on the backend, along with the app version.
		/// The reply decides between a forced client update, the new-player flow and GetPlayer.
		/// </summary>
		public void GetIdentity(string awsKey, string awsSecret, string awsToken, string identityId)
		{
			string retrievePath = "identity";
			Uri uri = new Uri(String.Format("https://{0}/", BuildPath(retrievePath)));

			IdentityRequest ir = 
			new IdentityRequest(
				identityId,
				awsKey,
				awsSecret,
				awsToken,
				Application.version
			);

			// JsonUtility writes the serializable fields of IdentityRequest. The exact bytes of
			// this string are hashed below and later sent, so it must not change in between.
			string bodyJson = JsonUtility.ToJson(ir);

			// The SHA-256 of the UTF-8 body, written as hex. It goes both into
			// X-Amz-Content-SHA256 and into the signature, which ties the signature to this exact
			// body.
			byte[] contentHash = AWS4SignerBase.CanonicalRequestHashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(bodyJson));
			string contentHashString = AWS4SignerBase.ToHexString(contentHash, true);	

			// Each entry here is in the dictionary when the signature is computed. Headers added
			// afterwards, other than Authorization, would not match what was signed.
			var headers = new Dictionary<string, string>
			{
				{ "X-Amz-Content-SHA256",			contentHashString},
				{ "content-length",	bodyJson.Length.ToString()},
				{ "content-type",	"application/json"},
				{ "X-Amz-Security-Token", awsToken},
			};	

			// The signer is told the target URI, the method, the execute-api service and the
			// gateway region. The gateway checks all of these against the signature.
			AWS4SignerForPOST signer = new AWS4SignerForPOST
			{
				EndpointUri = uri,
				HttpMethod = "POST",
				Service = "execute-api",
				Region = apiGatewayRegion
			};	

			// The signature is computed from these headers, the body hash and the temporary key
			// pair, and the result becomes the Authorization header.
			var authorization = signer.ComputeSignature(headers, string.Empty, contentHashString, awsKey, awsSecret);
			// Authorization is added only after signing, because the signature cannot cover the
			// header that carries it.
			headers.Add("Authorization", authorization);		
	
			byte[] payloadBytes = Encoding.UTF8.GetBytes(bodyJson);
			headers.Remove("Host");
			// Passing a body makes WWW send a POST. The request starts as soon as the object is
			// constructed.
			var www = new WWW(uri.AbsoluteUri, payloadBytes, headers);

			Send(www, (WWW resp) => 
			{
				if (string.IsNullOrEmpty(www.error)) 
				{
					// Every response is an APIResponse envelope: code picks the branch, message
					// carries text, and record holds a nested JSON string that is parsed again as
					// needed.
					APIResponse ar = JsonConvert.DeserializeObject<APIResponse>(www.text);
					MainUIManager mui = GameObject.FindGameObjectWithTag("MainUIManager").GetComponent<MainUIManager>();
					// The server rejected this Application.version. The update panel gets both the
					// local version and the server's message.
					if(ar.code.Equals("NEEDCLIENTUPDATE"))
					{
						mui.processingOverUI.HideOverUIPanel(true);
						mui.panel_clientupdate.InitClientUpdatePanel(Application.version, ar.message );
						mui.panel_clientupdate.OpenClientUpdatePanel();
					}
					else if (ar.code.Equals("GETIDENTITYSUCCESS") || ar.code.Equals("PUTIDENTITYSUCCESS"))
					{
						// Identity is in DDB
						DDBIdentity id = JsonConvert.DeserializeObject<DDBIdentity>(ar.record);

						// A record without a PlayerId means the identity exists but has no player
						// yet, so the terms and naming flow opens, which leads to PutPlayer.
						if(id.PlayerId == null || id.PlayerId.Equals(String.Empty))
						{
							mui.processingOverUI.HideOverUIPanel(true);
							mui.wrapper_login.SetActive(false);
							mui.wrapper_newplayer.SetActive(true);
							mui.panel_agree.OpenAgreePanel();
						}
						else
							GetPlayer(id.PlayerId);

					}
				}	
				else 	// Request Fail
				{
					UnityEngine.Debug.Log ("Error: " + www.error);
				}
				return;	
			});	
		}

		/// <summary>
		/// Loads the whole player state after login: profile, campaign, chest progress, formations,
		/// items and units. It then shows the lobby UI and starts the chest download.
		/// </summary>
		public void GetPlayer(string playerId)
		{
			string retrievePath = "player";
			Uri uri = new Uri(String.Format("https://{0}/{1}", BuildPath(retrievePath), playerId));

			PlayerRequest pr = 
			new PlayerRequest(
				playerId,
				awsToken
			);

			string bodyJson = JsonUtility.ToJson(pr);

			byte[] contentHash = AWS4SignerBase.CanonicalRequestHashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(bodyJson));
			string contentHashString = AWS4SignerBase.ToHexString(contentHash, true);	

			// Unlike GetIdentity, this request and most later ones also send the Cognito identity
			// id and the token as extra signed headers.
			var headers = new Dictionary<string, string>
			{
				{ "X-Amz-Content-SHA256",			contentHashString},
				{ "content-length",	bodyJson.Length.ToString()},
				{ "content-type",	"application/json"},
				{ "X-Amz-Security-Token", awsToken},
				{ "identityId", credentials.GetIdentityId() },				
				{ "awsToken", awsToken}
			};	

			AWS4SignerForPOST signer = new AWS4SignerForPOST
			{
				EndpointUri = uri,
				HttpMethod = "POST",
				Service = "execute-api",
				Region = apiGatewayRegion
			};	

			var authorization = signer.ComputeSignature(headers, string.Empty, contentHashString, awsKey, awsSecret);
			headers.Add("Authorization", authorization);		
	
			byte[] payloadBytes = Encoding.UTF8.GetBytes(bodyJson);
			headers.Remove("Host");
			var www = new WWW(uri.AbsoluteUri, payloadBytes, headers);

			Send(www, (WWW resp) => 
			{
				if (string.IsNullOrEmpty(www.error)) 
				{
					APIResponse ar = JsonConvert.DeserializeObject<APIResponse>(www.text);
					MainUIManager mui = GameObject.FindGameObjectWithTag("MainUIManager").GetComponent<MainUIManager>();
					// The record is a nested JSON string holding the player together with their
					// items and units.
					if(ar.code.Equals("GETPLAYERSUCCESS"))
					{
						
						Debug.Log(ar.record);
						// The record is logged before parsing, so a malformed record can still be
						// inspected.
						PlayerResponse p = JsonConvert.DeserializeObject<PlayerResponse>(ar.record);

						DDBPlayer player = p.Player;
						// 주인공 정보를 가져온다.

						// set player data to playerManager
						PlayerDelta playerChange = PlayerManager.Instance.SetPlayerData(player);
						// Buff and buy counter are read back from PlayerManager after
						// SetPlayerData, so they reflect the data that was just stored.
						PlayerManager.Instance.UpdateBuffData(PlayerManager.Instance.playerData.Buff);
						PlayerManager.Instance.UpdateBuyCounter(PlayerManager.Instance.playerData.BuyCounter);

						// set last play campaign to game manager
						GameManager.Instance.SetCampaign(RepositoryManager.Instance.GetCampaign(PlayerManager.Instance.playerData.LastPlayCampaign));
						
						// Campaign progress must be loaded before the GetCampaignProgress call two
						// lines below, which reads lastPlayStageId from it.
						RepositoryManager.Instance.InitCampaignProgress(PlayerManager.Instance.playerData.CampaignProgress);

						RepositoryManager.Instance.InitChestProgress(PlayerManager.Instance.playerData.ChestProgress);

						// The current campaign comes from SetCampaign above, so LastPlayCampaign
						// decides which progress entry supplies the stage id.
						PlayerManager.Instance.stageId  = RepositoryManager.Instance.GetCampaignProgress(GameManager.Instance.currentCampaign.campaignId).lastPlayStageId;		

						// Formation은 처음 가져오면, 
						// UI Manager에서 GetCampaignProgress(LastPlayCampaign)을 통해 lastPlayStageId을 가져와서 Stage에 대한 UI를 그린다.
						List<DDBFormation> formationList = player.Formation;
						// Formations come straight from the player object, not from a separate
						// request.
						RepositoryManager.Instance.InitFormationList(formationList);

						// The currency UI is driven by the PlayerDelta that SetPlayerData
						// returned.
						mui.UpdateCoinUI(playerChange.Coin, false);
						mui.UpdateGemUI(playerChange.PurpleGem, playerChange.OrangeGem, false);	
						mui.UpdatePlayerLevelUI(false);
						mui.wrapper_login.SetActive(false);		
						mui.wrapper_existplayer.SetActive(true);	

						// Items and units arrive in the same response, so no InitPlayerItem or
						// InitPlayerUnit request is needed here.
						RepositoryManager.Instance.InitPlayerItemFromDDB(p.ItemList);
						RepositoryManager.Instance.InitUnitList(p.UnitList);
						// InitPlayerUnitOp runs after InitUnitList, so it sees the units that were
						// just loaded.
						PlayerManager.Instance.InitPlayerUnitOp();

						// The start button and overlay are released only after this coroutine has
						// finished loading the chests.
						StartCoroutine(InitPlayerUnitAndItem(PlayerManager.Instance.playerData.PlayerId));
					}
					else if(ar.code.Equals("NOPLAYER"))
					{
						// No player exists for this identity yet, so the new-player screen opens.
						// Its name entry later calls PutPlayer.
						mui.processingOverUI.HideOverUIPanel(true);
						mui.wrapper_login.SetActive(false);
						mui.wrapper_newplayer.SetActive(true);
						// 닉네임을 짓는 과정						
					}
				}	
				else 	// Request Fail
				{
					UnityEngine.Debug.Log ("Error: " + www.error);
				}
				return;	
			});	
		}

		/// <summary>
		/// Creates the player record for the current identity with the chosen name. On success it
		/// runs the same state-loading sequence as GetPlayer and closes the new-player screen.
		/// </summary>
		public void PutPlayer(string playerName)
		{	
			string identityId = credentials.GetIdentityId();			
			// These locals hide the fields of the same name and capture them now, so the provider
			// ids sent are the ones set by the last login.
			string facebookUserId = this.facebookUserId;
			string googleUserId = this.googleUserId;
			string retrievePath = "player";
			Uri uri = new Uri(String.Format("https://{0}", BuildPath(retrievePath)));
			mm.mum.Log("uri : " + uri.ToString());

			// Most fields are null or -1. Only the identity id, the provider ids, the name and
			// "temp" are filled in here, and the returned record supplies the real values.
			DDBPlayer player =
			new DDBPlayer(
				identityId,
				null,
				facebookUserId,
				googleUserId,
				-1,
				-1,
				-1,
				-1,
				-1,
				playerName,
				"temp",
				null,
				null,
				null,
				null,
				null,
				null,
				null
				);

			PutPlayerRequest ppr = 
			new PutPlayerRequest(
				player,
				awsToken
			);

			// Only the body length is logged, so the token inside the body does not reach the log.
			string bodyJson = JsonUtility.ToJson(ppr);
			mm.mum.Log("bodyJson length : " + bodyJson.Length);

			byte[] contentHash = AWS4SignerBase.CanonicalRequestHashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(bodyJson));
			string contentHashString = AWS4SignerBase.ToHexString(contentHash, true);	

			var headers = new Dictionary<string, string>
			{
				{ "X-Amz-Content-SHA256",			contentHashString},
				{ "content-length",	bodyJson.Length.ToString()},
				{ "content-type",	"application/json"},
				{ "X-Amz-Security-Token", awsToken},
				{ "identityId", credentials.GetIdentityId() },				
				{ "awsToken", awsToken}
	
			};	

			AWS4SignerForPOST signer = new AWS4SignerForPOST
			{
				EndpointUri = uri,
				HttpMethod = "POST",
				Service = "execute-api",
				Region = apiGatewayRegion
			};	

			var authorization = signer.ComputeSignature(headers, string.Empty, contentHashString, awsKey, awsSecret);
			headers.Add("Authorization", authorization);		
	
			byte[] payloadBytes = Encoding.UTF8.GetBytes(bodyJson);
			headers.Remove("Host");
			var www = new WWW(uri.AbsoluteUri, payloadBytes, headers);

			Send(www, (WWW resp) => 
			{
				if (string.IsNullOrEmpty(www.error)) 
				{
					APIResponse ar = JsonConvert.DeserializeObject<APIResponse>(www.text);
					MainUIManager mui = GameObject.FindGameObjectWithTag("MainUIManager").GetComponent<MainUIManager>();
					// Success returns a PutPlayerResponse shaped like GetPlayer's PlayerResponse,
					// so the loading steps below follow the same order for the same reasons.
					if(ar.code.Equals("PUTPLAYERSUCCESS"))
					{
						PutPlayerResponse p = JsonConvert.DeserializeObject<PutPlayerResponse>(ar.record);

						DDBPlayer tempPlayer = p.Player;
						// 주인공 정보를 가져온다.

						// set player data to playerManager
						PlayerDelta playerChange = PlayerManager.Instance.SetPlayerData(tempPlayer);
						PlayerManager.Instance.UpdateBuffData(PlayerManager.Instance.playerData.Buff);
						PlayerManager.Instance.UpdateBuyCounter(PlayerManager.Instance.playerData.BuyCounter);

						// set last play campaign to game manager
						GameManager.Instance.SetCampaign(RepositoryManager.Instance.GetCampaign(PlayerManager.Instance.playerData.LastPlayCampaign));
						
						RepositoryManager.Instance.InitCampaignProgress(PlayerManager.Instance.playerData.CampaignProgress);

						RepositoryManager.Instance.InitChestProgress(PlayerManager.Instance.playerData.ChestProgress);

						PlayerManager.Instance.stageId  = RepositoryManager.Instance.GetCampaignProgress(GameManager.Instance.currentCampaign.campaignId).lastPlayStageId;		

						// Formation은 처음 가져오면, 
						// UI Manager에서 GetCampaignProgress(LastPlayCampaign)을 통해 lastPlayStageId을 가져와서 Stage에 대한 UI를 그린다.
						List<DDBFormation> formationList = tempPlayer.Formation;
						RepositoryManager.Instance.InitFormationList(formationList);



						// 여기서 새로운 화면으로 넘어감
						mui.UpdateCoinUI(playerChange.Coin, false);
						mui.UpdateGemUI(playerChange.PurpleGem, playerChange.OrangeGem, false);	
						mui.UpdatePlayerLevelUI(false);
						mui.wrapper_login.SetActive(false);	
						// Unlike GetPlayer, this branch also hides wrapper_newplayer, because the
						// player arrived here from the naming screen.
						mui.wrapper_newplayer.SetActive(false);	
						mui.wrapper_existplayer.SetActive(true);

						RepositoryManager.Instance.InitPlayerItemFromDDB(p.ItemList);
						RepositoryManager.Instance.InitUnitList(p.UnitList);
						PlayerManager.Instance.InitPlayerUnitOp();

						// As in GetPlayer, the chest list loads last and then releases the start
						// button.
						StartCoroutine(InitPlayerUnitAndItem(PlayerManager.Instance.playerData.PlayerId));
					}
					else if (ar.code.Equals("PUTPLAYERFAIL"))
					{
						Debug.LogError("플레이어에게 적절한 에러 메시지를 보여준다");
					}
					else if (ar.code.Equals("UPDATEIDENTITYFAIL"))
					{
						Debug.LogError("플레이어에게 적절한 에러 메시지를 보여준다");
					}
				}	
				else 	// Request Fail
				{
					UnityEngine.Debug.Log ("Error: " + www.error);
				}
				return;	
			});	
		}

		/// <summary>
		/// Final step of entering the lobby. It waits for the chest list, then enables Start, hides
		/// the overlay, shows the top UI, and opens the hire panel for a player with no units.
		/// </summary>
		private IEnumerator InitPlayerUnitAndItem(string playerId)
		{
			// Yielding the nested coroutine suspends this one until InitPlayerChest has handled
			// its response.
			yield return StartCoroutine(InitPlayerChest(playerId));
			MainUIManager mui = GameObject.FindGameObjectWithTag("MainUIManager").GetComponent<MainUIManager>();			
			mui.button_start.interactable = true;
			mui.processingOverUI.HideOverUIPanel(true);	
			
			mui.animator_topui.SetTrigger("show");
			
			// A player with zero units is sent straight to hiring. A new account from PutPlayer
			// takes this path when the server returns no units.
			if(RepositoryManager.Instance.playerUnitList.Count == 0)
				mui.panel_hire.OpenHirePanel();
		}

		/// <summary>
		/// Re-downloads the unit list as a coroutine. The caller must run it with StartCoroutine,
		/// since calling it directly only creates an iterator that never runs.
		/// </summary>
		public IEnumerator InitPlayerUnit(string playerId)
		{
			string retrievePath = "player";
			Uri uri = new Uri(String.Format("https://{0}/{1}/unit", BuildPath(retrievePath), playerId));

			UnitListRequest ulr = 
			new UnitListRequest(
				playerId,
				awsToken
			);

			string bodyJson = JsonUtility.ToJson(ulr);

			byte[] contentHash = AWS4SignerBase.CanonicalRequestHashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(bodyJson));
			string contentHashString = AWS4SignerBase.ToHexString(contentHash, true);	

			var headers = new Dictionary<string, string>
			{
				{ "X-Amz-Content-SHA256",			contentHashString},
				{ "content-length",	bodyJson.Length.ToString()},
				{ "content-type",	"application/json"},
				{ "X-Amz-Security-Token", awsToken},
				{ "identityId", credentials.GetIdentityId() },				
				{ "awsToken", awsToken}
			};	

			AWS4SignerForPOST signer = new AWS4SignerForPOST
			{
				EndpointUri = uri,
				HttpMethod = "POST",
				Service = "execute-api",
				Region = apiGatewayRegion
			};	

			var authorization = signer.ComputeSignature(headers, string.Empty, contentHashString, awsKey, awsSecret);
			headers.Add("Authorization", authorization);		
	
			byte[] payloadBytes = Encoding.UTF8.GetBytes(bodyJson);
			headers.Remove("Host");
			var www = new WWW(uri.AbsoluteUri, payloadBytes, headers);

			// Yielding the WWW suspends the coroutine until the request has finished or failed.
			yield return www;

			if (string.IsNullOrEmpty(www.error)) 
			{
				APIResponse ar = JsonConvert.DeserializeObject<APIResponse>(www.text);
				if(ar.code.Equals("GETUNITLISTSUCCESS"))
				{
					// The record is a JSON array of DDBUnit, parsed with Newtonsoft.
					List<DDBUnit> uls = JsonConvert.DeserializeObject<List<DDBUnit>>(ar.record);

					// set my unit to PlayerManager
					RepositoryManager.Instance.InitUnitList(uls);
					// The unit operations are rebuilt after the list is replaced, so they refer to
					// the new units.
					PlayerManager.Instance.InitPlayerUnitOp();
				}
				else if(ar.code.Equals("GETUNITLISTFAIL"))
				{
					Debug.LogError("플레이어에게 적절한 에러 메시지를 보여준다");
				}					
				else if(ar.code.Equals("GETUNITMETALISTFAIL"))
				{
					Debug.LogError("플레이어에게 적절한 에러 메시지를 보여준다");
				}							
				else if(ar.code.Equals("GETUNITSTYLELISTFAIL"))
				{
					Debug.LogError("플레이어에게 적절한 에러 메시지를 보여준다");
				}								
			}	
			else 	// Request Fail
			{
				UnityEngine.Debug.Log ("Error: " + www.error);
			}
		}	

		// 게임 시작하면 불린다
		public IEnumerator InitPlayerItem(string playerId)
		{
			// Re-downloads the item list. Only GETITEMLISTSUCCESS changes state; the other
			// branches only log.
			string retrievePath = "player";
			Uri uri = new Uri(String.Format("https://{0}/{1}/item", BuildPath(retrievePath), playerId));

			ItemListRequest ilr = 
			new ItemListRequest(
				playerId,
				awsToken
			);

			string bodyJson = JsonUtility.ToJson(ilr);

			byte[] contentHash = AWS4SignerBase.CanonicalRequestHashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(bodyJson));
			string contentHashString = AWS4SignerBase.ToHexString(contentHash, true);	

			var headers = new Dictionary<string, string>
			{
				{ "X-Amz-Content-SHA256",			contentHashString},
				{ "content-length",	bodyJson.Length.ToString()},
				{ "content-type",	"application/json"},
				{ "X-Amz-Security-Token", awsToken},
				{ "identityId", credentials.GetIdentityId() },				
				{ "awsToken", awsToken}
			};	

			AWS4SignerForPOST signer = new AWS4SignerForPOST
			{
				EndpointUri = uri,
				HttpMethod = "POST",
				Service = "execute-api",
				Region = apiGatewayRegion
			};	

			var authorization = signer.ComputeSignature(headers, string.Empty, contentHashString, awsKey, awsSecret);
			headers.Add("Authorization", authorization);		
	
			byte[] payloadBytes = Encoding.UTF8.GetBytes(bodyJson);
			headers.Remove("Host");
			var www = new WWW(uri.AbsoluteUri, payloadBytes, headers);

			yield return www;

			if (string.IsNullOrEmpty(www.error)) 
			{
				APIResponse ar = JsonConvert.DeserializeObject<APIResponse>(www.text);
				if(ar.code.Equals("GETITEMLISTSUCCESS"))
				{
					// The record is a JSON array of DDBItem, which replaces the repository's item
					// list.
					List<DDBItem> ils = JsonConvert.DeserializeObject<List<DDBItem>>(ar.record);

					// set my items to RepositoryManager			
					RepositoryManager.Instance.InitPlayerItemFromDDB(ils);
				}
				else if(ar.code.Equals("GETUNITLISTFAIL"))
				{
					Debug.LogError("플레이어에게 적절한 에러 메시지를 보여준다");
				}					
				else if(ar.code.Equals("GETUNITMETALISTFAIL"))
				{
					Debug.LogError("플레이어에게 적절한 에러 메시지를 보여준다");
				}							
				else if(ar.code.Equals("GETUNITSTYLELISTFAIL"))
				{
					Debug.LogError("플레이어에게 적절한 에러 메시지를 보여준다");
				}								
			}	
			else 	// Request Fail
			{
				UnityEngine.Debug.Log ("Error: " + www.error);
			}
		}	

		/// <summary>
		/// Hires a unit with a starting item and reports the outcome to hirePanel. Success passes
		/// the envelope; a failure passes either the envelope or the transport error string.
		/// </summary>
		public IEnumerator HireUnit(HirePanel hirePanel, UnitModel unitData, UnitMeta unitMeta, HumanUnitStyle unitStyle, string startItemId)
		{

			if(PlayerManager.Instance.playerData == null || PlayerManager.Instance.playerData.PlayerId.Equals(string.Empty))
				UnityEngine.Debug.LogError("Player is not initialized");

			string identityId = credentials.GetIdentityId();			
			string playerId = PlayerManager.Instance.playerData.PlayerId;
			// startItemId must resolve to an EquipmentModel, because equipmentType is read from it
			// right away.
			EquipmentModel startItemData = (EquipmentModel)RepositoryManager.Instance.GetItemData(startItemId);

			// The slot is 0 for a weapon and 1 for a tool. Any other equipment type keeps the
			// default 0, so a weapon starter goes to slot 0 and a tool starter to slot 1.
			int startItemSlotIndex = 0;
			if(startItemData.equipmentType == EquipmentType.weapon)
				startItemSlotIndex = 0;		
			else if(startItemData.equipmentType == EquipmentType.tool)
				startItemSlotIndex = 1;		
				
			string createPath = "player";
			Uri uri = new Uri(String.Format("https://{0}/{1}/hire", BuildPath(createPath), playerId));

			DDBUnit unit =
			new DDBUnit(
				playerId,
				unitData,
				unitMeta,
				unitStyle
			);

			// The request carries the new unit, the starting item, its slot and the session token.
			HireRequest hireRequest =
			new HireRequest(
				unit,
				startItemId,
				startItemSlotIndex,
				awsToken
			);

			
			string bodyJson = JsonUtility.ToJson(hireRequest);

			byte[] contentHash = AWS4SignerBase.CanonicalRequestHashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(bodyJson));
			string contentHashString = AWS4SignerBase.ToHexString(contentHash, true);	

			var headers = new Dictionary<string, string>
			{
				{ "X-Amz-Content-SHA256",			contentHashString},
				{ "content-length",	bodyJson.Length.ToString()},
				{ "content-type",	"application/json"},
				{ "X-Amz-Security-Token", awsToken},
				{ "identityId", credentials.GetIdentityId() },				
				{ "awsToken", awsToken}
			};	

			AWS4SignerForPOST signer = new AWS4SignerForPOST
			{
				EndpointUri = uri,
				HttpMethod = "POST",
				Service = "execute-api",
				Region = apiGatewayRegion
			};	

			var authorization = signer.ComputeSignature(headers, string.Empty, contentHashString, awsKey, awsSecret);
			headers.Add("Authorization", authorization);		
	
			byte[] payloadBytes = Encoding.UTF8.GetBytes(bodyJson);
			headers.Remove("Host");
			var www = new WWW(uri.AbsoluteUri, payloadBytes, headers);
			yield return www;
			
			if (string.IsNullOrEmpty(www.error)) 
			{
				APIResponse ar = JsonConvert.DeserializeObject<APIResponse>(www.text);
				// The success envelope already holds the unit data, so the panel can update
				// without another request.
				if(ar.code.Equals("PUTUNITSUCCESS"))
				{					
					// Unit 데이터까지 받아왔으니 바로 성공
					hirePanel.OnHireUnitSuccess(ar);
				}
				else if(ar.code.Equals("GETPLAYERFAIL") ||
					ar.code.Equals("PUTUNITFAIL") ||
					ar.code.Equals("UPDATECURRENCYFAIL") ||
					ar.code.Equals("NOTENOUGHTCURRENCY"))
				{
					// The listed codes and the else branch below call the same handler, so every
					// non-success code reaches OnHireUnitFail with the envelope.
					hirePanel.OnHireUnitFail(ar);
				}
				else
				{
					hirePanel.OnHireUnitFail(ar);
				}
			}
			else
			{
				// A transport failure passes the error string instead of an envelope, which needs
				// a separate OnHireUnitFail overload.
				UnityEngine.Debug.Log ("Error: " + www.error);
				hirePanel.OnHireUnitFail(www.error);
			}
		}	 

		/// <summary>
		/// Claims the stage clear reward described by prr and reports the result to the stage
		/// result panel through the PlayManager.
		/// </summary>
		public IEnumerator GetStageReward(StageRewardRequest prr)
		{
							
			string playerId = PlayerManager.Instance.playerData.PlayerId;
			string createPath = "reward";
			Uri uri = new Uri(String.Format("https://{0}/progress", BuildPath(createPath), playerId));
			
			string bodyJson = JsonUtility.ToJson(prr);

			byte[] contentHash = AWS4SignerBase.CanonicalRequestHashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(bodyJson));
			string contentHashString = AWS4SignerBase.ToHexString(contentHash, true);	

			var headers = new Dictionary<string, string>
			{
				{ "X-Amz-Content-SHA256",			contentHashString},
				{ "content-length",	bodyJson.Length.ToString()},
				{ "content-type",	"application/json"},
				{ "X-Amz-Security-Token", awsToken},
				{ "identityId", credentials.GetIdentityId() },				
				{ "awsToken", awsToken}
			};	

			AWS4SignerForPOST signer = new AWS4SignerForPOST
			{
				EndpointUri = uri,
				HttpMethod = "POST",
				Service = "execute-api",
				Region = apiGatewayRegion
			};	

			var authorization = signer.ComputeSignature(headers, string.Empty, contentHashString, awsKey, awsSecret);
			headers.Add("Authorization", authorization);		
	
			byte[] payloadBytes = Encoding.UTF8.GetBytes(bodyJson);
			headers.Remove("Host");
			var www = new WWW(uri.AbsoluteUri, payloadBytes, headers);
			yield return www;
			
			// The PlayManager is looked up only after the request finishes, so it must still exist
			// in the scene at that point.
			PlayManager pm = GameObject.FindGameObjectWithTag("PlayManager").GetComponent<PlayManager>(); // need reference temporarily
			if (string.IsNullOrEmpty(www.error)) 
			{
				APIResponse ar = JsonConvert.DeserializeObject<APIResponse>(www.text);

				// Every code other than PROGRESSREWARDSUCCESS goes to OnStageRewardFail. The
				// listed codes and the else branch take the same action.
				if(ar.code.Equals("PROGRESSREWARDSUCCESS"))
				{					
					pm.pum.panel_stageresult.OnStageRewardSuccess(ar);
				}
				else if(ar.code.Equals("PLAYERDONOTHAVECAMPAIGN") ||
						ar.code.Equals("GETPLAYERFAIL") ||
						ar.code.Equals("PLAYERLEVELCALCULATIONFAIL") ||
						ar.code.Equals("UPDATEPLAYEREXPFAIL") ||
						ar.code.Equals("GETMATERIALLISTFAIL") ||
						ar.code.Equals("UPDATEMATERIALQUANTITYFAIL"))
				{
					Debug.LogError("플레이어에게 적절한 에러 메시지를 보여준다");
					pm.pum.panel_stageresult.OnStageRewardFail(ar);
				}
				else
				{
					Debug.LogError("플레이어에게 적절한 에러 메시지를 보여준다");
					pm.pum.panel_stageresult.OnStageRewardFail(ar);
				}
			}
			else
			{
				UnityEngine.Debug.Log ("Error: " + www.error);	
				pm.pum.panel_stageresult.OnStageRewardFail(www.error);			
			}
		}	
		
	   	/// <summary>
	   	/// Claims the rest reward described by rrr. The outcome goes to the rest panel reached
	   	/// through the LobbyManager.
	   	/// </summary>
	   	public IEnumerator GetRestReward(RestRewardRequest rrr)
		{
							
			string playerId = PlayerManager.Instance.playerData.PlayerId;
			string createPath = "reward";
			Uri uri = new Uri(String.Format("https://{0}/rest", BuildPath(createPath), playerId));
			
			string bodyJson = JsonUtility.ToJson(rrr);

			byte[] contentHash = AWS4SignerBase.CanonicalRequestHashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(bodyJson));
			string contentHashString = AWS4SignerBase.ToHexString(contentHash, true);	

			var headers = new Dictionary<string, string>
			{
				{ "X-Amz-Content-SHA256",			contentHashString},
				{ "content-length",	bodyJson.Length.ToString()},
				{ "content-type",	"application/json"},
				{ "X-Amz-Security-Token", awsToken},
				{ "identityId", credentials.GetIdentityId() },				
				{ "awsToken", awsToken}
			};	

			AWS4SignerForPOST signer = new AWS4SignerForPOST
			{
				EndpointUri = uri,
				HttpMethod = "POST",
				Service = "execute-api",
				Region = apiGatewayRegion
			};	

			var authorization = signer.ComputeSignature(headers, string.Empty, contentHashString, awsKey, awsSecret);
			headers.Add("Authorization", authorization);		
	
			byte[] payloadBytes = Encoding.UTF8.GetBytes(bodyJson);
			headers.Remove("Host");
			var www = new WWW(uri.AbsoluteUri, payloadBytes, headers);
			yield return www;
			
			// The LobbyManager is found by tag after the response arrives. The lobby scene must
			// still be loaded when the request completes.
			LobbyManager lm = GameObject.FindGameObjectWithTag("LobbyManager").GetComponent<LobbyManager>(); // need reference temporarily
			if (string.IsNullOrEmpty(www.error)) 
			{
				APIResponse ar = JsonConvert.DeserializeObject<APIResponse>(www.text);

				if(ar.code.Equals("RESTREWARDSUCCESS"))
				{					
					lm.lum.panel_rest.OnRestRewardSuccess(ar);
				}
				else if(ar.code.Equals("PLAYERDONOTHAVECAMPAIGN") ||
						ar.code.Equals("GETPLAYERFAIL") ||
						ar.code.Equals("PLAYERLEVELCALCULATIONFAIL") ||
						ar.code.Equals("UPDATEPLAYEREXPFAIL") ||
						ar.code.Equals("GETMATERIALLISTFAIL") ||
						ar.code.Equals("UPDATEMATERIALQUANTITYFAIL"))
				{
					lm.lum.panel_rest.OnRestRewardFail(ar);
				}
				else
				{
					lm.lum.panel_rest.OnRestRewardFail(ar);
				}
			}
			else
			{
				UnityEngine.Debug.Log ("Error: " + www.error);	
				lm.lum.panel_rest.OnRestRewardFail(www.error);			
			}
		}	

		/// <summary>
		/// Sends an equip request for item haveId on unit unitId and returns at once. The reply is
		/// handled in the Send callback.
		/// </summary>
		public void EquipItem(string unitId, string haveId)
		{
			string playerId = PlayerManager.Instance.playerData.PlayerId;

			string createPath = "player";
			// For example, playerId "p1", unitId "u1" and haveId "h1" give
			// ".../prod/player/p1/unit/u1/item/h1/equip".
			Uri uri = new Uri(String.Format("https://{0}/{1}/unit/{2}/item/{3}/equip", BuildPath(createPath), playerId, unitId, haveId));

			ItemEquipRequest iqr =
			new ItemEquipRequest(
				unitId,
				haveId,
				awsToken
			);

			
			string bodyJson = JsonUtility.ToJson(iqr);

			byte[] contentHash = AWS4SignerBase.CanonicalRequestHashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(bodyJson));
			string contentHashString = AWS4SignerBase.ToHexString(contentHash, true);	

			var headers = new Dictionary<string, string>
			{
				{ "X-Amz-Content-SHA256",			contentHashString},
				{ "content-length",	bodyJson.Length.ToString()},
				{ "content-type",	"application/json"},
				{ "X-Amz-Security-Token", awsToken},
				{ "identityId", credentials.GetIdentityId() },				
				{ "awsToken", awsToken}
			};	

			AWS4SignerForPOST signer = new AWS4SignerForPOST
			{
				EndpointUri = uri,
				HttpMethod = "POST",
				Service = "execute-api",
				Region = apiGatewayRegion
			};	

			var authorization = signer.ComputeSignature(headers, string.Empty, contentHashString, awsKey, awsSecret);
			headers.Add("Authorization", authorization);		
	
			byte[] payloadBytes = Encoding.UTF8.GetBytes(bodyJson);
			headers.Remove("Host");
			var www = new WWW(uri.AbsoluteUri, payloadBytes, headers);

			// Being fire-and-forget, the caller gets no completion signal; transport errors are
			// only logged.
			Send(www, (WWW resp) => 
			{
				if (string.IsNullOrEmpty(www.error)) 
				{
					APIResponse ar = JsonConvert.DeserializeObject<APIResponse>(www.text);
					if(ar.code.Equals("####"))
					{
						// 응답 결과에 따른 동작
					}
					else if (ar.code.Equals("####"))
					{
						Debug.LogError("플레이어에게 적절한 에러 메시지를 보여준다");
					}
				}	
				else 	// Request Fail
				{
					UnityEngine.Debug.Log ("Error: " + www.error);
				}
				return;	
			});
		}

		/// <summary>
		/// Same request shape as EquipItem, sent to the "unequip" route with an ItemUnequipRequest.
		/// </summary>
		public void UnequipItem(string unitId, string haveId)
		{
			string playerId = PlayerManager.Instance.playerData.PlayerId;

			string createPath = "player";
			Uri uri = new Uri(String.Format("https://{0}/{1}/unit/{2}/item/{3}/unequip", BuildPath(createPath), playerId, unitId, haveId));

			ItemUnequipRequest iqr =
			new ItemUnequipRequest(
				unitId,
				haveId,
				awsToken
			);

			
			string bodyJson = JsonUtility.ToJson(iqr);

			byte[] contentHash = AWS4SignerBase.CanonicalRequestHashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(bodyJson));
			string contentHashString = AWS4SignerBase.ToHexString(contentHash, true);	

			var headers = new Dictionary<string, string>
			{
				{ "X-Amz-Content-SHA256",			contentHashString},
				{ "content-length",	bodyJson.Length.ToString()},
				{ "content-type",	"application/json"},
				{ "X-Amz-Security-Token", awsToken},
				{ "identityId", credentials.GetIdentityId() },				
				{ "awsToken", awsToken}
			};	

			AWS4SignerForPOST signer = new AWS4SignerForPOST
			{
				EndpointUri = uri,
				HttpMethod = "POST",
				Service = "execute-api",
				Region = apiGatewayRegion
			};	

			var authorization = signer.ComputeSignature(headers, string.Empty, contentHashString, awsKey, awsSecret);
			headers.Add("Authorization", authorization);		
	
			byte[] payloadBytes = Encoding.UTF8.GetBytes(bodyJson);
			headers.Remove("Host");
			var www = new WWW(uri.AbsoluteUri, payloadBytes, headers);

			Send(www, (WWW resp) => 
			{
				if (string.IsNullOrEmpty(www.error)) 
				{
					APIResponse ar = JsonConvert.DeserializeObject<APIResponse>(www.text);
					if(ar.code.Equals("####"))
					{
						// 응답 결과에 따른 동작
					}
					else if (ar.code.Equals("####"))
					{
						Debug.LogError("플레이어에게 적절한 에러 메시지를 보여준다");
					}
				}	
				else 	// Request Fail
				{
					UnityEngine.Debug.Log ("Error: " + www.error);
				}
				return;	
			});	
		}

		/// <summary>
		/// Puts unitId into formation slot slotIndex without waiting. The slot number appears both
		/// in the path and in the body.
		/// </summary>
		public void SetFormation(string playerId, int slotIndex, string unitId)
		{
			string createPath = "player";
			Uri uri = new Uri(String.Format("https://{0}/{1}/formation/{2}/set", BuildPath(createPath), playerId, slotIndex));

			// This body carries only playerId, slot and unitId; the session token goes in the
			// headers only.
			SetFormationRequest sfr = 
			new SetFormationRequest(
				playerId,
				slotIndex,
				unitId);
			
			string bodyJson = JsonUtility.ToJson(sfr);

			byte[] contentHash = AWS4SignerBase.CanonicalRequestHashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(bodyJson));
			string contentHashString = AWS4SignerBase.ToHexString(contentHash, true);	

			var headers = new Dictionary<string, string>
			{
				{ "X-Amz-Content-SHA256",			contentHashString},
				{ "content-length",	bodyJson.Length.ToString()},
				{ "content-type",	"application/json"},
				{ "X-Amz-Security-Token", awsToken},
				{ "identityId", credentials.GetIdentityId() },				
				{ "awsToken", awsToken}
			};	

			AWS4SignerForPOST signer = new AWS4SignerForPOST
			{
				EndpointUri = uri,
				HttpMethod = "POST",
				Service = "execute-api",
				Region = apiGatewayRegion
			};	

			var authorization = signer.ComputeSignature(headers, string.Empty, contentHashString, awsKey, awsSecret);
			headers.Add("Authorization", authorization);		
	
			byte[] payloadBytes = Encoding.UTF8.GetBytes(bodyJson);
			headers.Remove("Host");
			var www = new WWW(uri.AbsoluteUri, payloadBytes, headers);

			Send(www, (WWW resp) => 
			{
				if (string.IsNullOrEmpty(www.error))
				{
					APIResponse ar = JsonConvert.DeserializeObject<APIResponse>(www.text);
					if(ar.code.Equals("####"))
					{
						// 응답 결과에 따른 동작
					}
					else if (ar.code.Equals("####"))
					{
						Debug.LogError("플레이어에게 적절한 에러 메시지를 보여준다");
					}
				}	 
				else 	// Request Fail
				{
					UnityEngine.Debug.Log ("Error: " + www.error);
				}
				return;	
			});
		}

		/// <summary>
		/// Clears formation slot slotIndex through the "reset" route, fire-and-forget like
		/// SetFormation. The body again leaves out the token.
		/// </summary>
		public void ResetFormation(string playerId, int slotIndex)
		{
			string createPath = "player";
			Uri uri = new Uri(String.Format("https://{0}/{1}/formation/{2}/reset", BuildPath(createPath), playerId, slotIndex));

			UnsetFormationRequest usfr = new UnsetFormationRequest(playerId, slotIndex);

			string bodyJson = JsonUtility.ToJson(usfr);

			byte[] contentHash = AWS4SignerBase.CanonicalRequestHashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(bodyJson));
			string contentHashString = AWS4SignerBase.ToHexString(contentHash, true);	

			var headers = new Dictionary<string, string>
			{
				{ "X-Amz-Content-SHA256",			contentHashString},
				{ "content-length",	bodyJson.Length.ToString()},
				{ "content-type",	"application/json"},
				{ "X-Amz-Security-Token", awsToken},
				{ "identityId", credentials.GetIdentityId() },				
				{ "awsToken", awsToken}
			};	

			AWS4SignerForPOST signer = new AWS4SignerForPOST
			{
				EndpointUri = uri,
				HttpMethod = "POST",
				Service = "execute-api",
				Region = apiGatewayRegion
			};	

			var authorization = signer.ComputeSignature(headers, string.Empty, contentHashString, awsKey, awsSecret);
			headers.Add("Authorization", authorization);		
	
			byte[] payloadBytes = Encoding.UTF8.GetBytes(bodyJson);
			headers.Remove("Host");
			var www = new WWW(uri.AbsoluteUri, payloadBytes, headers);

			Send(www, (WWW resp) => 
			{
				if (string.IsNullOrEmpty(www.error)) 
				{
					APIResponse ar = JsonConvert.DeserializeObject<APIResponse>(www.text);
					if(ar.code.Equals("####"))
					{
						// 응답 결과에 따른 동작
					}
					else if (ar.code.Equals("####"))
					{
						Debug.LogError("플레이어에게 적절한 에러 메시지를 보여준다");
					}
				}	 
				else 	// Request Fail
				{
					UnityEngine.Debug.Log ("Error: " + www.error);
				}
				return;	
			});		
		}

		/// <summary>
		/// Buys formation slot slotIndex and reports the result to the unit info panel. A transport
		/// error goes to the fail handler as a string.
		/// </summary>
		public IEnumerator BuyFormation(string playerId, int slotIndex)
		{
			string retrievePath = "player";
			Uri uri = new Uri(String.Format("https://{0}/{1}/formation/{2}/buy", BuildPath(retrievePath), playerId, slotIndex));

			BuyFormationRequest bfr = 
			new BuyFormationRequest(
				playerId,
				slotIndex,
				awsToken
			);

			string bodyJson = JsonUtility.ToJson(bfr);

			byte[] contentHash = AWS4SignerBase.CanonicalRequestHashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(bodyJson));
			string contentHashString = AWS4SignerBase.ToHexString(contentHash, true);	

			var headers = new Dictionary<string, string>
			{
				{ "X-Amz-Content-SHA256",			contentHashString},
				{ "content-length",	bodyJson.Length.ToString()},
				{ "content-type",	"application/json"},
				{ "X-Amz-Security-Token", awsToken},
				{ "identityId", credentials.GetIdentityId() },				
				{ "awsToken", awsToken}
			};	

			AWS4SignerForPOST signer = new AWS4SignerForPOST
			{
				EndpointUri = uri,
				HttpMethod = "POST",
				Service = "execute-api",
				Region = apiGatewayRegion
			};	

			var authorization = signer.ComputeSignature(headers, string.Empty, contentHashString, awsKey, awsSecret);
			headers.Add("Authorization", authorization);		
	
			byte[] payloadBytes = Encoding.UTF8.GetBytes(bodyJson);
			headers.Remove("Host");
			var www = new WWW(uri.AbsoluteUri, payloadBytes, headers);
			
			yield return www;

			LobbyManager lm = GameObject.FindGameObjectWithTag("LobbyManager").GetComponent<LobbyManager>(); // need reference temporarily
			if (string.IsNullOrEmpty(www.error)) 
			{
				APIResponse ar = JsonConvert.DeserializeObject<APIResponse>(www.text);
				if (ar.code.Equals("BUYFORMATIONSUCCESS"))
				{
					lm.lum.panel_unitinfo.OnBuyFormationSuccess(ar);
				}
				else if(ar.code.Equals("NOTIMPLEMENT") || 
					ar.code.Equals("NOTENOUGHTCURRENCY") || 
					ar.code.Equals("GETPLAYERFAIL") || 
					ar.code.Equals("UPDATEPLAYERFAIL"))
				{
					lm.lum.panel_unitinfo.OnBuyFormationFail(ar);
				}
			}	
			else 	// Request Fail
			{
				UnityEngine.Debug.Log ("Error: " + www.error);
				lm.lum.panel_unitinfo.OnBuyFormationFail(www.error);
			}
		}

		/// <summary>
		/// Crafts itemId for the current player. The result goes to the craft panel, and every
		/// non-success code or transport error is reported as a failure.
		/// </summary>
		public IEnumerator CraftItem(string itemId)
		{
			string playerId = PlayerManager.Instance.playerData.PlayerId;
			string retrievePath = "player";
			Uri uri = new Uri(String.Format("https://{0}/{1}/craft/{2}", BuildPath(retrievePath), playerId, itemId));

			CraftItemRequest cir = 
			new CraftItemRequest(
				itemId,
				awsToken
			); 

			string bodyJson = JsonUtility.ToJson(cir);

			byte[] contentHash = AWS4SignerBase.CanonicalRequestHashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(bodyJson));
			string contentHashString = AWS4SignerBase.ToHexString(contentHash, true);	

			var headers = new Dictionary<string, string>
			{
				{ "X-Amz-Content-SHA256",			contentHashString},
				{ "content-length",	bodyJson.Length.ToString()},
				{ "content-type",	"application/json"},
				{ "X-Amz-Security-Token", awsToken},
				{ "identityId", credentials.GetIdentityId() },				
				{ "awsToken", awsToken}
			};	

			AWS4SignerForPOST signer = new AWS4SignerForPOST
			{
				EndpointUri = uri,
				HttpMethod = "POST",
				Service = "execute-api",
				Region = apiGatewayRegion
			};	

			var authorization = signer.ComputeSignature(headers, string.Empty, contentHashString, awsKey, awsSecret);
			headers.Add("Authorization", authorization);		
	
			byte[] payloadBytes = Encoding.UTF8.GetBytes(bodyJson);
			headers.Remove("Host");
			var www = new WWW(uri.AbsoluteUri, payloadBytes, headers);
			yield return www;

			LobbyManager lm = GameObject.FindGameObjectWithTag("LobbyManager").GetComponent<LobbyManager>(); // need reference temporarily
			if (string.IsNullOrEmpty(www.error)) 
			{
				APIResponse ar = JsonConvert.DeserializeObject<APIResponse>(www.text);
				// The long code list and the else branch call the same OnCraftItemFail, so adding
				// a new failure code needs no change here.
				if (ar.code.Equals("CRAFTITEMSUCCESS"))
				{
					lm.lum.panel_craft.OnCraftItemSuccess(ar);
				}
				else if (ar.code.Equals("GETDOONAITEMFAIL") || 
					ar.code.Equals("NONCRAFTABLEITEM") || 
					ar.code.Equals("GETPLAYERFAIL") || 
					ar.code.Equals("NOTENOUGHPLAYERLEVEL") || 
					ar.code.Equals("GETMATERIALLISTFAIL") || 
					ar.code.Equals("PUTCRAFTITEMFAIL") || 
					ar.code.Equals("UPDATECURRENCYFAIL") || 
					ar.code.Equals("UPDATEMATERIALQUANTITYFAIL") || 
					ar.code.Equals("NOTENOUGHMATERIAL"))
				{
					Debug.LogError("플레이어에게 적절한 에러 메시지를 보여준다");
					lm.lum.panel_craft.OnCraftItemFail(ar);
				}
				else
				{
					Debug.LogError("플레이어에게 적절한 에러 메시지를 보여준다");
					lm.lum.panel_craft.OnCraftItemFail(ar);
				}
			}
			else
			{
				UnityEngine.Debug.Log ("Error: " + www.error);	
				lm.lum.panel_craft.OnCraftItemFail(www.error);			
			}
		}	

		/// <summary>
		/// Salvages the owned item haveId, and the unit info panel receives the outcome.
		/// </summary>
		public IEnumerator SalvageItem(string haveId)
		{
			string playerId = PlayerManager.Instance.playerData.PlayerId;
			string retrievePath = "player";
			Uri uri = new Uri(String.Format("https://{0}/{1}/item/{2}/salvage", BuildPath(retrievePath), playerId, haveId));

			// The quantity is always 1, so one call salvages a single item.
			SalvageRequest sr = 
			new SalvageRequest(
				haveId,
				1,
				awsToken
			); 

			string bodyJson = JsonUtility.ToJson(sr);

			byte[] contentHash = AWS4SignerBase.CanonicalRequestHashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(bodyJson));
			string contentHashString = AWS4SignerBase.ToHexString(contentHash, true);	

			var headers = new Dictionary<string, string>
			{
				{ "X-Amz-Content-SHA256",			contentHashString},
				{ "content-length",	bodyJson.Length.ToString()},
				{ "content-type",	"application/json"},
				{ "X-Amz-Security-Token", awsToken},
				{ "identityId", credentials.GetIdentityId() },				
				{ "awsToken", awsToken}
			};	

			AWS4SignerForPOST signer = new AWS4SignerForPOST
			{
				EndpointUri = uri,
				HttpMethod = "POST",
				Service = "execute-api",
				Region = apiGatewayRegion
			};	

			var authorization = signer.ComputeSignature(headers, string.Empty, contentHashString, awsKey, awsSecret);
			headers.Add("Authorization", authorization);		
	
			byte[] payloadBytes = Encoding.UTF8.GetBytes(bodyJson);
			headers.Remove("Host");
			var www = new WWW(uri.AbsoluteUri, payloadBytes, headers);
			yield return www;

			LobbyManager lm = GameObject.FindGameObjectWithTag("LobbyManager").GetComponent<LobbyManager>(); // need reference temporarily
			if (string.IsNullOrEmpty(www.error)) 
			{
				APIResponse ar = JsonConvert.DeserializeObject<APIResponse>(www.text);
				if(ar.code.Equals("SALVAGEITEMSUCCESS"))
				{
					lm.lum.panel_unitinfo.OnSalvageItemSuccess(ar);
				}
				else if(ar.code.Equals("GETDOONAITEMFAIL") ||
					ar.code.Equals("GETPLAYERITEMFAIL") || 
					ar.code.Equals("SALVAGEIMPOSSIBLE") || 
					ar.code.Equals("GETMATERIALLISTFAIL") || 
					ar.code.Equals("GETDOONAITEMFAIL") || 
					ar.code.Equals("SALVAGEITEMFAIL") || 
					ar.code.Equals("DELETEPLAYERITEMFAIL"))
				{
					Debug.LogError("플레이어에게 적절한 에러 메시지를 보여준다");
					lm.lum.panel_unitinfo.OnSalvageItemFail(ar);
				}
				else
				{
					Debug.LogError("플레이어에게 적절한 에러 메시지를 보여준다");
					lm.lum.panel_unitinfo.OnSalvageItemFail(ar);
				}
			}
			else
			{
				UnityEngine.Debug.Log ("Error: " + www.error);	
				lm.lum.panel_unitinfo.OnSalvageItemFail(www.error);
			}
		}	

		/// <summary>
		/// Uses the owned item haveId on unit unitId. Each identifier appears in the path and again
		/// in the body.
		/// </summary>
		public IEnumerator UseItem(string haveId, string unitId)
		{
			string playerId = PlayerManager.Instance.playerData.PlayerId;
			string retrievePath = "player";
			Uri uri = new Uri(String.Format("https://{0}/{1}/item/{2}/unit/{3}/use", BuildPath(retrievePath), playerId, haveId, unitId));

			UseItemRequest uir =  new UseItemRequest(
				haveId,
				unitId,
				awsToken
			); 

			string bodyJson = JsonUtility.ToJson(uir);

			byte[] contentHash = AWS4SignerBase.CanonicalRequestHashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(bodyJson));
			string contentHashString = AWS4SignerBase.ToHexString(contentHash, true);	

			var headers = new Dictionary<string, string>
			{
				{ "X-Amz-Content-SHA256",			contentHashString},
				{ "content-length",	bodyJson.Length.ToString()},
				{ "content-type",	"application/json"},
				{ "X-Amz-Security-Token", awsToken},
				{ "identityId", credentials.GetIdentityId() },				
				{ "awsToken", awsToken}
			};	

			AWS4SignerForPOST signer = new AWS4SignerForPOST
			{
				EndpointUri = uri,
				HttpMethod = "POST",
				Service = "execute-api",
				Region = apiGatewayRegion
			};	

			var authorization = signer.ComputeSignature(headers, string.Empty, contentHashString, awsKey, awsSecret);
			headers.Add("Authorization", authorization);		
	
			byte[] payloadBytes = Encoding.UTF8.GetBytes(bodyJson);
			headers.Remove("Host");
			var www = new WWW(uri.AbsoluteUri, payloadBytes, headers);
			yield return www;

			LobbyManager lm = GameObject.FindGameObjectWithTag("LobbyManager").GetComponent<LobbyManager>(); // need reference temporarily
			if (string.IsNullOrEmpty(www.error)) 
			{
				APIResponse ar = JsonConvert.DeserializeObject<APIResponse>(www.text);
				if(ar.code.Equals("USEITEMSUCCESS"))
				{
					lm.lum.panel_unitinfo.OnUseItemSuccess(ar);
				}
				else if(ar.code.Equals("GETDOONAITEMFAIL") ||
					ar.code.Equals("GETPLAYERITEMFAIL") || 
					ar.code.Equals("SALVAGEIMPOSSIBLE") || 
					ar.code.Equals("GETMATERIALLISTFAIL") || 
					ar.code.Equals("GETDOONAITEMFAIL") || 
					ar.code.Equals("SALVAGEITEMFAIL") || 
					ar.code.Equals("DELETEPLAYERITEMFAIL"))
				{
					Debug.LogError("플레이어에게 적절한 에러 메시지를 보여준다");
					lm.lum.panel_unitinfo.OnUseItemFail(ar);
				}
				else
				{
					Debug.LogError("플레이어에게 적절한 에러 메시지를 보여준다");
					lm.lum.panel_unitinfo.OnUseItemFail(ar);
				}
			}
			else
			{
				UnityEngine.Debug.Log ("Error: " + www.error);	
				lm.lum.panel_unitinfo.OnUseItemFail(www.error);
			}
		}	

		/// <summary>
		/// Sells quantity units of the owned item haveId. Success and every kind of failure are
		/// reported to the unit info panel.
		/// </summary>
		public IEnumerator SellItem(string haveId, int quantity)
		{
			UnityEngine.Debug.Log("SyncManager.SellItem(" + haveId + ", " + quantity + ")");			
			string playerId = PlayerManager.Instance.playerData.PlayerId;
			string retrievePath = "player";
			// The quantity is also part of the path; for example, haveId "h1" and quantity 3 end
			// in "/item/h1/sell/3".
			Uri uri = new Uri(String.Format("https://{0}/{1}/item/{2}/sell/{3}", BuildPath(retrievePath), playerId, haveId, quantity));

			SellItemRequest sir = 
			new SellItemRequest(
				haveId,
				quantity, 
				awsToken
			); 

			string bodyJson = JsonUtility.ToJson(sir);

			byte[] contentHash = AWS4SignerBase.CanonicalRequestHashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(bodyJson));
			string contentHashString = AWS4SignerBase.ToHexString(contentHash, true);	

			var headers = new Dictionary<string, string>
			{
				{ "X-Amz-Content-SHA256",			contentHashString},
				{ "content-length",	bodyJson.Length.ToString()},
				{ "content-type",	"application/json"},
				{ "X-Amz-Security-Token", awsToken},
				{ "identityId", credentials.GetIdentityId() },				
				{ "awsToken", awsToken}
			};	

			AWS4SignerForPOST signer = new AWS4SignerForPOST
			{
				EndpointUri = uri,
				HttpMethod = "POST",
				Service = "execute-api",
				Region = apiGatewayRegion
			};	

			var authorization = signer.ComputeSignature(headers, string.Empty, contentHashString, awsKey, awsSecret);
			headers.Add("Authorization", authorization);		
	
			byte[] payloadBytes = Encoding.UTF8.GetBytes(bodyJson);
			headers.Remove("Host");
			var www = new WWW(uri.AbsoluteUri, payloadBytes, headers);
			yield return www;

			LobbyManager lm = GameObject.FindGameObjectWithTag("LobbyManager").GetComponent<LobbyManager>(); // need reference temporarily
			if (string.IsNullOrEmpty(www.error)) 
			{
				APIResponse ar = JsonConvert.DeserializeObject<APIResponse>(www.text);
				if(ar.code.Equals("SELLITEMSUCCESS"))
				{
					lm.lum.panel_unitinfo.OnSellItemSuccess(ar);
				}
				else if(ar.code.Equals("GETDOONAITEMFAIL")
					|| ar.code.Equals("SELLIMPOSSIBLE") 
					|| ar.code.Equals("NOTPOSSIBLEQUANTITY") 
					|| ar.code.Equals("GETDOONAITEMFAIL") 
					|| ar.code.Equals("UPDATEPLAYERCURRENCYFAIL") 
					|| ar.code.Equals("DELETEPLAYERITEMFAIL") 
					|| ar.code.Equals("UPDATEPLAYERITEMFAIL"))
				{
					Debug.LogError("플레이어에게 적절한 에러 메시지를 보여준다");
					lm.lum.panel_unitinfo.OnSellItemFail(ar);
				}
				else
				{
					Debug.LogError("플레이어에게 적절한 에러 메시지를 보여준다");
					lm.lum.panel_unitinfo.OnSellItemFail(ar);
				}
			}
			else
			{
				UnityEngine.Debug.Log ("Error: " + www.error);	
				lm.lum.panel_unitinfo.OnSellItemFail(www.error);
			}
		}

		/// <summary>
		/// Upgrades the owned item haveId. Every code other than UPGRADEITEMSUCCESS, and any
		/// transport error, goes to OnUpgradeItemFail.
		/// </summary>
		public IEnumerator UpgradeItem(string haveId)
		{
			string playerId = PlayerManager.Instance.playerData.PlayerId;
			string retrievePath = "player";
			Uri uri = new Uri(String.Format("https://{0}/{1}/item/{2}/upgrade", BuildPath(retrievePath), playerId, haveId));

			ItemUpgradeRequest iur = 
			new ItemUpgradeRequest(
				haveId,
				awsToken
			); 

			string bodyJson = JsonUtility.ToJson(iur);

			byte[] contentHash = AWS4SignerBase.CanonicalRequestHashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(bodyJson));
			string contentHashString = AWS4SignerBase.ToHexString(contentHash, true);	

			var headers = new Dictionary<string, string>
			{
				{ "X-Amz-Content-SHA256",			contentHashString},
				{ "content-length",	bodyJson.Length.ToString()},
				{ "content-type",	"application/json"},
				{ "X-Amz-Security-Token", awsToken},
				{ "identityId", credentials.GetIdentityId() },				
				{ "awsToken", awsToken}
			};	

			AWS4SignerForPOST signer = new AWS4SignerForPOST
			{
				EndpointUri = uri,
				HttpMethod = "POST",
				Service = "execute-api",
				Region = apiGatewayRegion
			};	

			var authorization = signer.ComputeSignature(headers, string.Empty, contentHashString, awsKey, awsSecret);
			headers.Add("Authorization", authorization);		
	
			byte[] payloadBytes = Encoding.UTF8.GetBytes(bodyJson);
			headers.Remove("Host");
			var www = new WWW(uri.AbsoluteUri, payloadBytes, headers);
			yield return www;

			LobbyManager lm = GameObject.FindGameObjectWithTag("LobbyManager").GetComponent<LobbyManager>(); // need reference temporarily
			if (string.IsNullOrEmpty(www.error)) 
			{
				APIResponse ar = JsonConvert.DeserializeObject<APIResponse>(www.text);
				if(ar.code.Equals("UPGRADEITEMSUCCESS"))
				{
					lm.lum.panel_unitinfo.OnUpgradeItemSuccess(ar);
				}
				else if(ar.code.Equals("GETPLAYERITEMFAIL") || 
					ar.code.Equals("UPGRADEIMPOSSIBLE") || 
					ar.code.Equals("GETDOONAITEMFAIL") || 
					ar.code.Equals("GETPLAYERFAIL") || 
					ar.code.Equals("UPDATEPLAYERITEMFAIL") || 
					ar.code.Equals("UPDATECURRENCYFAIL") || 
					ar.code.Equals("NOTENOUGHTCURRENCY"))
				{
					Debug.LogError("플레이어에게 적절한 에러 메시지를 보여준다");
					lm.lum.panel_unitinfo.OnUpgradeItemFail(ar);
				}
				else
				{
					Debug.LogError("플레이어에게 적절한 에러 메시지를 보여준다");
					lm.lum.panel_unitinfo.OnUpgradeItemFail(ar);
				}
			}
			else
			{
				UnityEngine.Debug.Log ("Error: " + www.error);	
				lm.lum.panel_unitinfo.OnUpgradeItemFail(www.error);
			}
		}

		/// <summary>
		/// Upgrades unit unitId. The reply is routed to the unit info panel like the item upgrade.
		/// </summary>
		public IEnumerator UpgradeUnit(string unitId)
		{
			string playerId = PlayerManager.Instance.playerData.PlayerId;
			string retrievePath = "player";
			Uri uri = new Uri(String.Format("https://{0}/{1}/unit/{2}/upgrade", BuildPath(retrievePath), playerId, unitId));

			UnitUpgradeRequest uur = 
			new UnitUpgradeRequest(
				unitId,
				awsToken
			); 

			string bodyJson = JsonUtility.ToJson(uur);

			byte[] contentHash = AWS4SignerBase.CanonicalRequestHashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(bodyJson));
			string contentHashString = AWS4SignerBase.ToHexString(contentHash, true);	

			var headers = new Dictionary<string, string>
			{
				{ "X-Amz-Content-SHA256",			contentHashString},
				{ "content-length",	bodyJson.Length.ToString()},
				{ "content-type",	"application/json"},
				{ "X-Amz-Security-Token", awsToken},
				{ "identityId", credentials.GetIdentityId() },				
				{ "awsToken", awsToken}
			};	

			AWS4SignerForPOST signer = new AWS4SignerForPOST
			{
				EndpointUri = uri,
				HttpMethod = "POST",
				Service = "execute-api",
				Region = apiGatewayRegion
			};	

			var authorization = signer.ComputeSignature(headers, string.Empty, contentHashString, awsKey, awsSecret);
			headers.Add("Authorization", authorization);		
	
			byte[] payloadBytes = Encoding.UTF8.GetBytes(bodyJson);
			headers.Remove("Host");
			var www = new WWW(uri.AbsoluteUri, payloadBytes, headers);
			yield return www;

			LobbyManager lm = GameObject.FindGameObjectWithTag("LobbyManager").GetComponent<LobbyManager>(); // need reference temporarily
			if (string.IsNullOrEmpty(www.error)) 
			{
				APIResponse ar = JsonConvert.DeserializeObject<APIResponse>(www.text);
				if(ar.code.Equals("UPGRADEUNITSUCCESS"))
				{
					lm.lum.panel_unitinfo.OnUpgradeUnitSuccess(ar);
				}
				else if(ar.code.Equals("UPGRADEIMPOSSIBLE") 
					|| ar.code.Equals("GETPLAYERFAIL") 
					|| ar.code.Equals("UPDATEUNITFAIL") 
					|| ar.code.Equals("UPDATECURRENCYFAIL") 
					|| ar.code.Equals("NOTENOUGHTCURRENCY"))
				{
					Debug.LogError("플레이어에게 적절한 에러 메시지를 보여준다");
					lm.lum.panel_unitinfo.OnUpgradeUnitFail(ar);
				}
				else
				{
					Debug.LogError("플레이어에게 적절한 에러 메시지를 보여준다");
					lm.lum.panel_unitinfo.OnUpgradeUnitFail(ar);
				}
			}
			else
			{
				UnityEngine.Debug.Log ("Error: " + www.error);	
				lm.lum.panel_unitinfo.OnUpgradeUnitFail(www.error);
			}
		}

		/// <summary>
		/// Rebirths unit unitId. Success goes to OnRebirthUnitSuccess and every other outcome goes
		/// to OnRebirthUnitFail.
		/// </summary>
		public IEnumerator RebirthUnit(string unitId)
		{
			string playerId = PlayerManager.Instance.playerData.PlayerId;
			string retrievePath = "player";
			Uri uri = new Uri(String.Format("https://{0}/{1}/unit/{2}/rebirth", BuildPath(retrievePath), playerId, unitId));

			UnitRebirthRequest urr = 
			new UnitRebirthRequest(
				unitId,
				awsToken
			); 

			string bodyJson = JsonUtility.ToJson(urr);

			byte[] contentHash = AWS4SignerBase.CanonicalRequestHashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(bodyJson));
			string contentHashString = AWS4SignerBase.ToHexString(contentHash, true);	

			var headers = new Dictionary<string, string>
			{
				{ "X-Amz-Content-SHA256",			contentHashString},
				{ "content-length",	bodyJson.Length.ToString()},
				{ "content-type",	"application/json"},
				{ "X-Amz-Security-Token", awsToken},
				{ "identityId", credentials.GetIdentityId() },				
				{ "awsToken", awsToken}
			};	

			AWS4SignerForPOST signer = new AWS4SignerForPOST
			{
				EndpointUri = uri,
				HttpMethod = "POST",
				Service = "execute-api",
				Region = apiGatewayRegion
			};	

			var authorization = signer.ComputeSignature(headers, string.Empty, contentHashString, awsKey, awsSecret);
			headers.Add("Authorization", authorization);		
	
			byte[] payloadBytes = Encoding.UTF8.GetBytes(bodyJson);
			headers.Remove("Host");
			var www = new WWW(uri.AbsoluteUri, payloadBytes, headers);
			yield return www;

			LobbyManager lm = GameObject.FindGameObjectWithTag("LobbyManager").GetComponent<LobbyManager>(); // need reference temporarily
			if (string.IsNullOrEmpty(www.error)) 
			{
				APIResponse ar = JsonConvert.DeserializeObject<APIResponse>(www.text);
				if(ar.code.Equals("REBIRTHUNITSUCCESS"))
				{
					lm.lum.panel_unitinfo.OnRebirthUnitSuccess(ar);
				}
				else if(ar.code.Equals("GETPLAYERFAIL") 
					|| ar.code.Equals("GETUNITFAIL") 
					|| ar.code.Equals("NOTENOUGHTCURRENCY") 
					|| ar.code.Equals("MAXREBIRTHLEVEL") 
					|| ar.code.Equals("NOTENOUGHUNITLEVEL") 
					|| ar.code.Equals("UPDATEUNITFAIL") 
					|| ar.code.Equals("UPDATEPLAYERFAIL"))
				{
					Debug.LogError("플레이어에게 적절한 에러 메시지를 보여준다");
					lm.lum.panel_unitinfo.OnRebirthUnitFail(ar);
				}
				else
				{
					Debug.LogError("플레이어에게 적절한 에러 메시지를 보여준다");
					lm.lum.panel_unitinfo.OnRebirthUnitFail(ar);
				}
			}
			else
			{
				UnityEngine.Debug.Log ("Error: " + www.error);	
				lm.lum.panel_unitinfo.OnRebirthUnitFail(www.error);
			}
		}

		/// <summary>
		/// Reads item rows from the local zentabex.db whose odr lies in [min, max], both ends
		/// inclusive under SQL BETWEEN. It uploads them as one JSON array; the response is parsed
		/// but not acted on.
		/// </summary>
		public void ImportZentabexItem(int min, int max)
		{
			string path = "doonaitem";
			Uri uri = new Uri(String.Format("https://{0}", BuildPath(path)));

			List<DDBZentabexItem> ddis = new List<DDBZentabexItem>();
			// Load DB
			SQLiteDB db = new SQLiteDB();
			// The database file is read from the app's persistent data folder, so it must already
			// be there before this is called.
			string filePath = Application.persistentDataPath + "/zentabex.db";
			db.Open(filePath);
			
			// item
			SQLiteQuery query_item = new SQLiteQuery(db, "select * from item where odr between ? and ?");
			// The bind order matches the placeholders: min fills the lower bound and max the
			// upper.
			query_item.Bind(min);
			query_item.Bind(max);
			while(query_item.Step())
			{
				string itemId = query_item.GetString("itemId");
				// itemOption
				List<DDBItemOptionSet> ioss = new List<DDBItemOptionSet>();
				List<DDBMaterial> mls = new List<DDBMaterial>();
				// A new option query is opened for each item row and released before the next row,
				// so only one nested statement is open at a time.
				SQLiteQuery query_itemOption = new SQLiteQuery(db, "select * from item_option where itemId = ?");
				query_itemOption.Bind(itemId);
				while(query_itemOption.Step())
				{									
					ioss.Add(new DDBItemOptionSet(
						query_itemOption.GetString("optionId"), 
						query_itemOption.GetInteger("optionLevel")
						));
				}
				// Releasing the statement here frees it before the outer loop steps to the next
				// item.
				query_itemOption.Release();
				
				// crafting material
				string materialSetId = query_item.GetString("materialSetId");
				// An item with no material set keeps an empty mls list and never runs the material
				// query.
				if(!String.IsNullOrEmpty(materialSetId))
				{
					// material
					SQLiteQuery query_material = new SQLiteQuery(db, "select * from materialset_material where materialSetId = ?");
					query_material.Bind(materialSetId);
					while(query_material.Step())
					{									
						mls.Add(new DDBMaterial(
							query_material.GetString("materialId"), 
							query_material.GetInteger("quantity")
							));
					}
					query_material.Release();
				}

				// The flags become true only when the column holds exactly 1. Any other integer
				// reads as false.
				DDBZentabexItem ddi = new DDBZentabexItem(
					query_item.GetString("itemId"),
					query_item.GetString("name"),
					query_item.GetString("description"),
					query_item.GetString("icon"),			
					query_item.GetString("itemQuality"),
					query_item.GetInteger("isStackable") == 1,
					query_item.GetInteger("isCraftable") == 1,		
					query_item.GetString("itemType"),	
					query_item.GetString("mainType"),	
					query_item.GetString("subType"),	
					query_item.GetInteger("requireLevel"),
					query_item.GetInteger("mainProp"),
					query_item.GetFloat("subProp"),
					query_item.GetString("rangeId"),
					ioss,
					mls,
					query_item.GetString("currencyType"),
					query_item.GetInteger("currencyValue")
				);

				ddis.Add(ddi);
			}			
			// The outer statement is released after its last row, and only then is the database
			// closed.
			query_item.Release();

			// Newtonsoft serializes the list below, because JsonUtility cannot write a bare list
			// as the top-level value.
			db.Close();

			// to json string
			string bodyJson = Newtonsoft.Json.JsonConvert.SerializeObject(ddis);

			// sign
			byte[] contentHash = AWS4SignerBase.CanonicalRequestHashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(bodyJson));
			string contentHashString = AWS4SignerBase.ToHexString(contentHash, true);	

			var headers = new Dictionary<string, string>
			{
				{ "X-Amz-Content-SHA256",			contentHashString},
				{ "content-length",	bodyJson.Length.ToString()},
				{ "content-type",	"application/json"},
				{ "X-Amz-Security-Token", awsToken},
				{ "identityId", credentials.GetIdentityId() },				
				{ "awsToken", awsToken}
			};	

			AWS4SignerForPOST signer = new AWS4SignerForPOST
			{
				EndpointUri = uri,
				HttpMethod = "POST",
				Service = "execute-api",
				Region = apiGatewayRegion
			};	

			var authorization = signer.ComputeSignature(headers, string.Empty, contentHashString, awsKey, awsSecret);
			headers.Add("Authorization", authorization);		
	
			byte[] payloadBytes = Encoding.UTF8.GetBytes(bodyJson);
			headers.Remove("Host");
			var www = new WWW(uri.AbsoluteUri, payloadBytes, headers);

			// The envelope is parsed but no branch acts on it. A transport error is only logged.
			Send(www, (WWW resp) => 
			{
				if (string.IsNullOrEmpty(www.error)) 
				{
					APIResponse ar = JsonConvert.DeserializeObject<APIResponse>(www.text);
				}	
				else 	// Request Fail
				{
					UnityEngine.Debug.Log ("Error: " + www.error);
				}
				return;	
			});	
		}
		
		  /// <summary>
		  /// Sends a store purchase of a gem item, with its transaction id and receipt, to the
		  /// second gateway. The outcome goes to the shop panel.
		  /// </summary>
		  public IEnumerator BuyGem(string shopItemId, string transactionId, string receipt)
		{
			string createPath = "shop";
			Uri uri = new Uri(String.Format("https://{0}/gem", BuildPath2(createPath)));

			// The basket always holds exactly one entry, the requested item with quantity 1.
			List<ShopItemSet> basket = new List<ShopItemSet>();
			basket.Add(new ShopItemSet(shopItemId, 1));

			// The seven-argument overload adds transactionId and receipt to the fields that the
			// coin and material requests send.
			ShopItemRequest shopItemRequest = new ShopItemRequest(
				PlayerManager.Instance.playerData.PlayerId,
				shopItemId,
				basket,
				transactionId,
				receipt,
				false,
				awsToken
			);
			
			string bodyJson = JsonUtility.ToJson(shopItemRequest);

			byte[] contentHash = AWS4SignerBase.CanonicalRequestHashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(bodyJson));
			string contentHashString = AWS4SignerBase.ToHexString(contentHash, true);	

			var headers = new Dictionary<string, string>
			{
				{ "X-Amz-Content-SHA256",			contentHashString},
				{ "content-length",	bodyJson.Length.ToString()},
				{ "content-type",	"application/json"},
				{ "X-Amz-Security-Token", awsToken},
				{ "identityId", credentials.GetIdentityId() },				
				{ "awsToken", awsToken}
			};	

			AWS4SignerForPOST signer = new AWS4SignerForPOST
			{
				EndpointUri = uri,
				HttpMethod = "POST",
				Service = "execute-api",
				Region = apiGatewayRegion
			};	

			var authorization = signer.ComputeSignature(headers, string.Empty, contentHashString, awsKey, awsSecret);
			headers.Add("Authorization", authorization);		
	
			byte[] payloadBytes = Encoding.UTF8.GetBytes(bodyJson);
			headers.Remove("Host");
			var www = new WWW(uri.AbsoluteUri, payloadBytes, headers);
			
			yield return www;

			LobbyManager lm = GameObject.FindGameObjectWithTag("LobbyManager").GetComponent<LobbyManager>(); // need reference temporarily
			if (string.IsNullOrEmpty(www.error)) 
			{
				APIResponse ar = JsonConvert.DeserializeObject<APIResponse>(www.text);
				if (ar.code.Equals("BUYGEMSUCCESS"))
				{
					lm.lum.panel_shop.OnShopItemBuySuccess(ar);
				}
				else if (ar.code.Equals("IAPSETUPFAIL") || 
					ar.code.Equals("VERIFYRECEIPTFAIL") || 
					ar.code.Equals("INVALIDSHOPITEM") || 
					ar.code.Equals("UPDATEPLAYERCURRENCYFAIL") || 
					ar.code.Equals("INVALIDIAP"))
				{				
					lm.lum.panel_shop.OnShopItemBuyFail(ar);
				}
				else
				{
					lm.lum.panel_shop.OnShopItemBuyFail(ar);
				}
			}
			else
			{
				lm.lum.panel_shop.OnShopItemBuyFail(www.error);			
			}
		}	
				  /// <summary>
				  /// Same flow as BuyGem, sent to the "package" route and accepting
				  /// BUYPACKAGESUCCESS as success.
				  /// </summary>
				  public IEnumerator BuyPackage(string shopItemId, string transactionId, string receipt)
		{
			string createPath = "shop";
			Uri uri = new Uri(String.Format("https://{0}/package", BuildPath2(createPath)));

			List<ShopItemSet> basket = new List<ShopItemSet>();
			basket.Add(new ShopItemSet(shopItemId, 1));

			ShopItemRequest shopItemRequest = new ShopItemRequest(
				PlayerManager.Instance.playerData.PlayerId,
				shopItemId,
				basket,
				transactionId,
				receipt,
				false,
				awsToken
			);
			
			string bodyJson = JsonUtility.ToJson(shopItemRequest);

			byte[] contentHash = AWS4SignerBase.CanonicalRequestHashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(bodyJson));
			string contentHashString = AWS4SignerBase.ToHexString(contentHash, true);	

			var headers = new Dictionary<string, string>
			{
				{ "X-Amz-Content-SHA256",			contentHashString},
				{ "content-length",	bodyJson.Length.ToString()},
				{ "content-type",	"application/json"},
				{ "X-Amz-Security-Token", awsToken},
				{ "identityId", credentials.GetIdentityId() },				
				{ "awsToken", awsToken}
			};	

			AWS4SignerForPOST signer = new AWS4SignerForPOST
			{
				EndpointUri = uri,
				HttpMethod = "POST",
				Service = "execute-api",
				Region = apiGatewayRegion
			};	

			var authorization = signer.ComputeSignature(headers, string.Empty, contentHashString, awsKey, awsSecret);
			headers.Add("Authorization", authorization);		
	
			byte[] payloadBytes = Encoding.UTF8.GetBytes(bodyJson);
			headers.Remove("Host");
			var www = new WWW(uri.AbsoluteUri, payloadBytes, headers);
			
			yield return www;

			LobbyManager lm = GameObject.FindGameObjectWithTag("LobbyManager").GetComponent<LobbyManager>(); // need reference temporarily
			if (string.IsNullOrEmpty(www.error)) 
			{
				APIResponse ar = JsonConvert.DeserializeObject<APIResponse>(www.text);
				if (ar.code.Equals("BUYPACKAGESUCCESS"))
				{
					lm.lum.panel_shop.OnShopItemBuySuccess(ar);
				}
				else if (ar.code.Equals("IAPSETUPFAIL") || 
					ar.code.Equals("VERIFYRECEIPTFAIL") || 
					ar.code.Equals("INVALIDSHOPITEM") || 
					ar.code.Equals("UPDATEPLAYERCURRENCYFAIL") || 
					ar.code.Equals("INVALIDIAP"))
				{				
					lm.lum.panel_shop.OnShopItemBuyFail(ar);
				}
				else
				{
					lm.lum.panel_shop.OnShopItemBuyFail(ar);
				}
			}
			else
			{
				lm.lum.panel_shop.OnShopItemBuyFail(www.error);			
			}
		}	

		/// <summary>
		/// Buys a coin item without a store receipt, using the five-argument ShopItemRequest.
		/// </summary>
		public IEnumerator BuyCoin(string shopItemId)
		{
			string createPath = "shop";
			Uri uri = new Uri(String.Format("https://{0}/coin", BuildPath2(createPath)));

			List<ShopItemSet> basket = new List<ShopItemSet>();
			basket.Add(new ShopItemSet(shopItemId, 1));

			// false fills the slot that BuyBuff fills with withAd.
			ShopItemRequest shopItemRequest = new ShopItemRequest(
				PlayerManager.Instance.playerData.PlayerId,
				shopItemId,
				basket,
				false,	
				awsToken
			);
			
			string bodyJson = JsonUtility.ToJson(shopItemRequest);

			byte[] contentHash = AWS4SignerBase.CanonicalRequestHashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(bodyJson));
			string contentHashString = AWS4SignerBase.ToHexString(contentHash, true);	

			var headers = new Dictionary<string, string>
			{
				{ "X-Amz-Content-SHA256",			contentHashString},
				{ "content-length",	bodyJson.Length.ToString()},
				{ "content-type",	"application/json"},
				{ "X-Amz-Security-Token", awsToken},
				{ "identityId", credentials.GetIdentityId() },				
				{ "awsToken", awsToken}
			};	

			AWS4SignerForPOST signer = new AWS4SignerForPOST
			{
				EndpointUri = uri,
				HttpMethod = "POST",
				Service = "execute-api",
				Region = apiGatewayRegion
			};	

			var authorization = signer.ComputeSignature(headers, string.Empty, contentHashString, awsKey, awsSecret);
			headers.Add("Authorization", authorization);		
	
			byte[] payloadBytes = Encoding.UTF8.GetBytes(bodyJson);
			headers.Remove("Host");
			var www = new WWW(uri.AbsoluteUri, payloadBytes, headers);
			
			yield return www;

			LobbyManager lm = GameObject.FindGameObjectWithTag("LobbyManager").GetComponent<LobbyManager>(); // need reference temporarily
			if (string.IsNullOrEmpty(www.error)) 
			{
				APIResponse ar = JsonConvert.DeserializeObject<APIResponse>(www.text);
				if (ar.code.Equals("BUYCOINSUCCESS"))
				{
					lm.lum.panel_shop.OnShopItemBuySuccess(ar);
				}
				else if (ar.code.Equals("INVALIDSHOPITEM") || 
					ar.code.Equals("GETPLAYERFAIL") || 
					ar.code.Equals("UPDATECURRENCYFAIL") || 				
					ar.code.Equals("NOTENOUGHTCURRENCY"))
				{				
					lm.lum.panel_shop.OnShopItemBuyFail(ar);
				}
				else
				{
					lm.lum.panel_shop.OnShopItemBuyFail(ar);
				}
			}
			else
			{
				lm.lum.panel_shop.OnShopItemBuyFail(www.error);			
			}
		}	
		

		/// <summary>
		/// Buys materials from a basket built by the caller, so this is the one shop call whose
		/// item list can hold more than one entry.
		/// </summary>
		public IEnumerator BuyMaterial(string shopItemId, List<ShopItemSet> basket)
		{
			string createPath = "shop";
			Uri uri = new Uri(String.Format("https://{0}/material", BuildPath2(createPath)));

			ShopItemRequest shopItemRequest = new ShopItemRequest(
				PlayerManager.Instance.playerData.PlayerId,
				shopItemId,
				basket,
				false,	
				awsToken
			);
			
			string bodyJson = JsonUtility.ToJson(shopItemRequest);
			byte[] contentHash = AWS4SignerBase.CanonicalRequestHashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(bodyJson));
			string contentHashString = AWS4SignerBase.ToHexString(contentHash, true);	

			var headers = new Dictionary<string, string>
			{
				{ "X-Amz-Content-SHA256",			contentHashString},
				{ "content-length",	bodyJson.Length.ToString()},
				{ "content-type",	"application/json"},
				{ "X-Amz-Security-Token", awsToken},
				{ "identityId", credentials.GetIdentityId() },				
				{ "awsToken", awsToken}
			};	

			AWS4SignerForPOST signer = new AWS4SignerForPOST
			{
				EndpointUri = uri,
				HttpMethod = "POST",
				Service = "execute-api",
				Region = apiGatewayRegion
			};	

			var authorization = signer.ComputeSignature(headers, string.Empty, contentHashString, awsKey, awsSecret);
			headers.Add("Authorization", authorization);		
	
			byte[] payloadBytes = Encoding.UTF8.GetBytes(bodyJson);
			headers.Remove("Host");
			var www = new WWW(uri.AbsoluteUri, payloadBytes, headers);
			
			yield return www;

			LobbyManager lm = GameObject.FindGameObjectWithTag("LobbyManager").GetComponent<LobbyManager>(); // need reference temporarily
			if (string.IsNullOrEmpty(www.error)) 
			{
				APIResponse ar = JsonConvert.DeserializeObject<APIResponse>(www.text);
				if (ar.code.Equals("BUYMATERIALSUCCESS"))
				{
					lm.lum.panel_shop.OnShopItemBuySuccess(ar);
				}
				else if (ar.code.Equals("INVALIDSHOPITEM") || 
					ar.code.Equals("GETPLAYERFAIL") || 
					ar.code.Equals("UPDATECURRENCYFAIL") || 
					ar.code.Equals("GETMATERIALLISTFAIL") || 
					ar.code.Equals("PUTMATERIALITEMFAIL") || 
					ar.code.Equals("UPDATECURRENCYFAIL") || 					
					ar.code.Equals("NOTENOUGHTCURRENCY"))
				{				
					lm.lum.panel_shop.OnShopItemBuyFail(ar);
				}
				else
				{
					lm.lum.panel_shop.OnShopItemBuyFail(ar);
				}
			}
			else
			{
				lm.lum.panel_shop.OnShopItemBuyFail(www.error);			
			}
		}	
		
		/// <summary>
		/// Buys a buff item, with withAd passed through to the request. Every outcome goes to the
		/// shop panel.
		/// </summary>
		public IEnumerator BuyBuff(string shopItemId, bool withAd = false)
		{
			string createPath = "shop";
			Uri uri = new Uri(String.Format("https://{0}/buff", BuildPath2(createPath)));

			List<ShopItemSet> basket = new List<ShopItemSet>();
			basket.Add(new ShopItemSet(shopItemId, 1));

			ShopItemRequest shopItemRequest = new ShopItemRequest(
				PlayerManager.Instance.playerData.PlayerId,
				shopItemId,
				basket,
				withAd,
				awsToken
			);
			
			string bodyJson = JsonUtility.ToJson(shopItemRequest);

			byte[] contentHash = AWS4SignerBase.CanonicalRequestHashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(bodyJson));
			string contentHashString = AWS4SignerBase.ToHexString(contentHash, true);	

			var headers = new Dictionary<string, string>
			{
				{ "X-Amz-Content-SHA256",			contentHashString},
				{ "content-length",	bodyJson.Length.ToString()},
				{ "content-type",	"application/json"},
				{ "X-Amz-Security-Token", awsToken},
				{ "identityId", credentials.GetIdentityId() },				
				{ "awsToken", awsToken}
			};	

			AWS4SignerForPOST signer = new AWS4SignerForPOST
			{
				EndpointUri = uri,
				HttpMethod = "POST",
				Service = "execute-api",
				Region = apiGatewayRegion
			};	

			var authorization = signer.ComputeSignature(headers, string.Empty, contentHashString, awsKey, awsSecret);
			headers.Add("Authorization", authorization);		
	
			byte[] payloadBytes = Encoding.UTF8.GetBytes(bodyJson);
			headers.Remove("Host");
			var www = new WWW(uri.AbsoluteUri, payloadBytes, headers);
			
			yield return www;

			LobbyManager lm = GameObject.FindGameObjectWithTag("LobbyManager").GetComponent<LobbyManager>(); // need reference temporarily
			if (string.IsNullOrEmpty(www.error)) 
			{
				APIResponse ar = JsonConvert.DeserializeObject<APIResponse>(www.text);
				if (ar.code.Equals("BUYBUFFSUCCESS"))
				{
					lm.lum.panel_shop.OnShopItemBuySuccess(ar);
				}
				else if (ar.code.Equals("INVALIDSHOPITEM") || 
					ar.code.Equals("GETPLAYERFAIL") || 
					ar.code.Equals("UPDATEPLAYERFAIL") || 					
					ar.code.Equals("NOTENOUGHTCURRENCY"))
				{
					lm.lum.panel_shop.OnShopItemBuyFail(ar);
				}
				else
				{
					lm.lum.panel_shop.OnShopItemBuyFail(ar);
				}
			}
			else
			{
				lm.lum.panel_shop.OnShopItemBuyFail(www.error);			
			}
		}	

		/// <summary>
		/// Requests the free buff for the current player. The body carries only the player id, and
		/// the outcome goes to lm.tm instead of a lobby panel.
		/// </summary>
		public IEnumerator GetFreeBuff()
		{
			UnityEngine.Debug.Log("GetFreeBuff()");
			string createPath = "shop";
			Uri uri = new Uri(String.Format("https://{0}/buff/free", BuildPath2(createPath)));

			FreeBuffRequest freeBuffRequest = new FreeBuffRequest(
				PlayerManager.Instance.playerData.PlayerId
			);
			
			string bodyJson = JsonUtility.ToJson(freeBuffRequest);

			byte[] contentHash = AWS4SignerBase.CanonicalRequestHashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(bodyJson));
			string contentHashString = AWS4SignerBase.ToHexString(contentHash, true);	

			var headers = new Dictionary<string, string>
			{
				{ "X-Amz-Content-SHA256",			contentHashString},
				{ "content-length",	bodyJson.Length.ToString()},
				{ "content-type",	"application/json"},
				{ "X-Amz-Security-Token", awsToken},
				{ "identityId", credentials.GetIdentityId() },				
				{ "awsToken", awsToken}
			};	

			AWS4SignerForPOST signer = new AWS4SignerForPOST
			{
				EndpointUri = uri,
				HttpMethod = "POST",
				Service = "execute-api",
				Region = apiGatewayRegion
			};	

			var authorization = signer.ComputeSignature(headers, string.Empty, contentHashString, awsKey, awsSecret);
			headers.Add("Authorization", authorization);		
	
			byte[] payloadBytes = Encoding.UTF8.GetBytes(bodyJson);
			headers.Remove("Host");
			var www = new WWW(uri.AbsoluteUri, payloadBytes, headers);
			
			yield return www;

			LobbyManager lm = GameObject.FindGameObjectWithTag("LobbyManager").GetComponent<LobbyManager>(); // need reference temporarily
			if (string.IsNullOrEmpty(www.error)) 
			{
				APIResponse ar = JsonConvert.DeserializeObject<APIResponse>(www.text);
				if (ar.code.Equals("GETFREEBUFFSUCCESS"))
				{
					// Success and every kind of failure are both reported on lm.tm.
					lm.tm.OnGetFreeBuffSuccess(ar);
				}
				else if (ar.code.Equals("INVALIDSHOPITEM") || 
					ar.code.Equals("GETPLAYERFAIL") || 
					ar.code.Equals("UPDATEPLAYERFAIL") || 					
					ar.code.Equals("NOTENOUGHTCURRENCY"))
				{
					lm.tm.OnGetFreeBuffFail(ar);
				}
				else
				{
					lm.tm.OnGetFreeBuffFail(ar);
				}
			}
			else
			{
				lm.tm.OnGetFreeBuffFail(www.error);			
			}
		}	


		/// <summary>
		/// Fetches the player's chest list from the second gateway. InitPlayerUnitAndItem waits for
		/// it before it releases the lobby UI.
		/// </summary>
		public IEnumerator InitPlayerChest(string playerId)
		{
			string createPath = "player";
			Uri uri = new Uri(String.Format("https://{0}/{1}/chest", BuildPath2(createPath), playerId));

			ChestListRequest clr = 
			new ChestListRequest(
				playerId,
				awsToken
			);

			string bodyJson = JsonUtility.ToJson(clr);

			byte[] contentHash = AWS4SignerBase.CanonicalRequestHashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(bodyJson));
			string contentHashString = AWS4SignerBase.ToHexString(contentHash, true);	

			var headers = new Dictionary<string, string>
			{
				{ "X-Amz-Content-SHA256",			contentHashString},
				{ "content-length",	bodyJson.Length.ToString()},
				{ "content-type",	"application/json"},
				{ "X-Amz-Security-Token", awsToken},
				{ "identityId", credentials.GetIdentityId() },				
				{ "awsToken", awsToken}
			};	

			AWS4SignerForPOST signer = new AWS4SignerForPOST
			{
				EndpointUri = uri,
				HttpMethod = "POST",
				Service = "execute-api",
				Region = apiGatewayRegion
			};	

			var authorization = signer.ComputeSignature(headers, string.Empty, contentHashString, awsKey, awsSecret);
			headers.Add("Authorization", authorization);		
	
			byte[] payloadBytes = Encoding.UTF8.GetBytes(bodyJson);
			headers.Remove("Host");
			var www = new WWW(uri.AbsoluteUri, payloadBytes, headers);

			yield return www;

			if (string.IsNullOrEmpty(www.error)) 
			{
				APIResponse ar = JsonConvert.DeserializeObject<APIResponse>(www.text);
				if(ar.code.Equals("GETCHESTLISTSUCCESS"))
				{
					// The record is parsed as a ChestListResponse and replaces the repository's
					// chest list. Other codes leave the list unchanged.
					ChestListResponse cls = JsonConvert.DeserializeObject<ChestListResponse>(ar.record);
					
					// set chest list to repositoryManager
					RepositoryManager.Instance.InitChestList(cls);
				}
				else if(ar.code.Equals("FAIL"))
				{
				}
			}
			else
			{
				UnityEngine.Debug.Log ("Error: " + www.error);
			}
		}

		/// <summary>
		/// Adds a reward chest for playerId and reports the result to the chest panel. "FAIL", any
		/// other code and transport errors all call OnAddRewardChestFail.
		/// </summary>
		public IEnumerator AddRewardChest(string playerId)
		{
			string createPath = "player";
			Uri uri = new Uri(String.Format("https://{0}/{1}/chest/add", BuildPath2(createPath), playerId));

			AddRewardChestRequest arcr =
			new AddRewardChestRequest(
				playerId,
				awsToken
			);

			string bodyJson = JsonUtility.ToJson(arcr);

			byte[] contentHash = AWS4SignerBase.CanonicalRequestHashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(bodyJson));
			string contentHashString = AWS4SignerBase.ToHexString(contentHash, true);	

			var headers = new Dictionary<string, string>
			{
				{ "X-Amz-Content-SHA256",			contentHashString},
				{ "content-length",	bodyJson.Length.ToString()},
				{ "content-type",	"application/json"},
				{ "X-Amz-Security-Token", awsToken},
				{ "identityId", credentials.GetIdentityId() },				
				{ "awsToken", awsToken}
			};	

			AWS4SignerForPOST signer = new AWS4SignerForPOST
			{
				EndpointUri = uri,
				HttpMethod = "POST",
				Service = "execute-api",
				Region = apiGatewayRegion
			};	

			var authorization = signer.ComputeSignature(headers, string.Empty, contentHashString, awsKey, awsSecret);
			headers.Add("Authorization", authorization);		
	
			byte[] payloadBytes = Encoding.UTF8.GetBytes(bodyJson);
			headers.Remove("Host");
			var www = new WWW(uri.AbsoluteUri, payloadBytes, headers);
			yield return www;
			
			LobbyManager lm = GameObject.FindGameObjectWithTag("LobbyManager").GetComponent<LobbyManager>(); 
			if (string.IsNullOrEmpty(www.error)) 
			{
				APIResponse ar = JsonConvert.DeserializeObject<APIResponse>(www.text);
				if(ar.code.Equals("ADDREWARDCHESTSUCCESS"))
				{					
					lm.lum.panel_chest.OnAddRewardChestSuccess(ar);
				}
				else if(ar.code.Equals("FAIL"))
				{
					lm.lum.panel_chest.OnAddRewardChestFail(ar);
				}
				else
				{
					lm.lum.panel_chest.OnAddRewardChestFail(ar);
				}
			}
			else
			{
				UnityEngine.Debug.Log ("Error: " + www.error);
				lm.lum.panel_chest.OnAddRewardChestFail(www.error);
			}

		}

		/// <summary>
		/// Opens the reward chest haveId. Success and failure go to the chest panel.
		/// </summary>
		public IEnumerator OpenRewardChest(string playerId, string haveId)
		{
			string createPath = "player";
			Uri uri = new Uri(String.Format("https://{0}/{1}/chest/{2}/openreward", BuildPath2(createPath), playerId, haveId));

			OpenRewardChestRequest orcr =
			new OpenRewardChestRequest(
				playerId,
				haveId,
				awsToken
			);

			string bodyJson = JsonUtility.ToJson(orcr);

			byte[] contentHash = AWS4SignerBase.CanonicalRequestHashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(bodyJson));
			string contentHashString = AWS4SignerBase.ToHexString(contentHash, true);	

			var headers = new Dictionary<string, string>
			{
				{ "X-Amz-Content-SHA256",			contentHashString},
				{ "content-length",	bodyJson.Length.ToString()},
				{ "content-type",	"application/json"},
				{ "X-Amz-Security-Token", awsToken},
				{ "identityId", credentials.GetIdentityId() },				
				{ "awsToken", awsToken}
			};	

			AWS4SignerForPOST signer = new AWS4SignerForPOST
			{
				EndpointUri = uri,
				HttpMethod = "POST",
				Service = "execute-api",
				Region = apiGatewayRegion
			};	

			var authorization = signer.ComputeSignature(headers, string.Empty, contentHashString, awsKey, awsSecret);
			headers.Add("Authorization", authorization);		
	
			byte[] payloadBytes = Encoding.UTF8.GetBytes(bodyJson);
			headers.Remove("Host");
			var www = new WWW(uri.AbsoluteUri, payloadBytes, headers);
			yield return www;
			
			LobbyManager lm = GameObject.FindGameObjectWithTag("LobbyManager").GetComponent<LobbyManager>(); // need reference temporarily
			if (string.IsNullOrEmpty(www.error)) 
			{
				APIResponse ar = JsonConvert.DeserializeObject<APIResponse>(www.text);
				if(ar.code.Equals("OPENREWARDCHESTSUCCESS"))
				{					
					lm.lum.panel_chest.OnOpenRewardChestSuccess(ar);
				}
				else if(ar.code.Equals("FAIL"))
				{
					lm.lum.panel_chest.OnOpenRewardChestFail(ar);
				}
				else
				{
					lm.lum.panel_chest.OnOpenRewardChestFail(ar);
				}
			}
			else
			{
				UnityEngine.Debug.Log ("Error: " + www.error);
				lm.lum.panel_chest.OnOpenRewardChestFail(www.error);
			}

		}

		/// <summary>
		/// Opens the gift chest haveId. The result goes to the shop panel, not the chest panel.
		/// </summary>
		public IEnumerator OpenGiftChest(string playerId, string haveId)
		{
			string createPath = "player";
			Uri uri = new Uri(String.Format("https://{0}/{1}/chest/{2}/opengift", BuildPath2(createPath), playerId, haveId));

			OpenGiftChestRequest ogcr =
			new OpenGiftChestRequest(
				playerId,
				haveId,
				awsToken
			);

			string bodyJson = JsonUtility.ToJson(ogcr);

			byte[] contentHash = AWS4SignerBase.CanonicalRequestHashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(bodyJson));
			string contentHashString = AWS4SignerBase.ToHexString(contentHash, true);	

			var headers = new Dictionary<string, string>
			{
				{ "X-Amz-Content-SHA256",			contentHashString},
				{ "content-length",	bodyJson.Length.ToString()},
				{ "content-type",	"application/json"},
				{ "X-Amz-Security-Token", awsToken},
				{ "identityId", credentials.GetIdentityId() },				
				{ "awsToken", awsToken}
			};	

			AWS4SignerForPOST signer = new AWS4SignerForPOST
			{
				EndpointUri = uri,
				HttpMethod = "POST",
				Service = "execute-api",
				Region = apiGatewayRegion
			};	

			var authorization = signer.ComputeSignature(headers, string.Empty, contentHashString, awsKey, awsSecret);
			headers.Add("Authorization", authorization);		
	
			byte[] payloadBytes = Encoding.UTF8.GetBytes(bodyJson);
			headers.Remove("Host");
			var www = new WWW(uri.AbsoluteUri, payloadBytes, headers);
			yield return www;
			
			LobbyManager lm = GameObject.FindGameObjectWithTag("LobbyManager").GetComponent<LobbyManager>(); // need reference temporarily
			if (string.IsNullOrEmpty(www.error)) 
			{
				APIResponse ar = JsonConvert.DeserializeObject<APIResponse>(www.text);
				if(ar.code.Equals("OPENGIFTCHESTSUCCESS"))
				{					
					lm.lum.panel_shop.OnOpenGiftChestSuccess(ar);
				}
				else if(ar.code.Equals("GETPLAYERFAIL") || ar.code.Equals("GETPLAYERGIFTCHESTFAIL") ||
					ar.code.Equals("GETPLAYERSTACKABLEITEMFAIL") || ar.code.Equals("UPDATEPLAYERFAIL") ||
					ar.code.Equals("UPDATEPLAYERGIFTCHESTFAIL") || ar.code.Equals("ADDGIFTCHESTCONTENTFAIL"))
				{
					lm.lum.panel_shop.OnOpenGiftChestFail(ar);
				}
				else
				{
					lm.lum.panel_shop.OnOpenGiftChestFail(ar);
				}
			}
			else
			{
				UnityEngine.Debug.Log ("Error: " + www.error);
				lm.lum.panel_shop.OnOpenGiftChestFail(www.error);
			}

		}

		/// <summary>
		/// Deletes the gift chest haveId. Every code other than DELETEGIFTCHESTSUCCESS is reported
		/// to the shop panel as a failure.
		/// </summary>
		public IEnumerator DeleteGiftChest(string playerId, string haveId)
		{
			string createPath = "player";
			Uri uri = new Uri(String.Format("https://{0}/{1}/chest/{2}/deletegift", BuildPath2(createPath), playerId, haveId));

			DeleteGiftChestRequest dgcr =
			new DeleteGiftChestRequest(
				playerId,
				haveId,
				awsToken
			);

			string bodyJson = JsonUtility.ToJson(dgcr);

			byte[] contentHash = AWS4SignerBase.CanonicalRequestHashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(bodyJson));
			string contentHashString = AWS4SignerBase.ToHexString(contentHash, true);	

			var headers = new Dictionary<string, string>
			{
				{ "X-Amz-Content-SHA256",			contentHashString},
				{ "content-length",	bodyJson.Length.ToString()},
				{ "content-type",	"application/json"},
				{ "X-Amz-Security-Token", awsToken},
				{ "identityId", credentials.GetIdentityId() },				
				{ "awsToken", awsToken}
			};	

			AWS4SignerForPOST signer = new AWS4SignerForPOST
			{
				EndpointUri = uri,
				HttpMethod = "POST",
				Service = "execute-api",
				Region = apiGatewayRegion
			};	

			var authorization = signer.ComputeSignature(headers, string.Empty, contentHashString, awsKey, awsSecret);
			headers.Add("Authorization", authorization);		
	
			byte[] payloadBytes = Encoding.UTF8.GetBytes(bodyJson);
			headers.Remove("Host");
			var www = new WWW(uri.AbsoluteUri, payloadBytes, headers);
			yield return www;
			
			LobbyManager lm = GameObject.FindGameObjectWithTag("LobbyManager").GetComponent<LobbyManager>(); // need reference temporarily
			if (string.IsNullOrEmpty(www.error)) 
			{
				APIResponse ar = JsonConvert.DeserializeObject<APIResponse>(www.text);
				if(ar.code.Equals("DELETEGIFTCHESTSUCCESS"))
				{					
					lm.lum.panel_shop.OnDeleteGiftChestSuccess(ar);
				}				
				else if(ar.code.Equals("UPDATEGIFTCHESTFAIL"))
				{
					lm.lum.panel_shop.OnDeleteGiftChestFail(ar);
				}
				else
				{
					lm.lum.panel_shop.OnDeleteGiftChestFail(ar);
				}
			}
			else
			{
				UnityEngine.Debug.Log ("Error: " + www.error);
				lm.lum.panel_shop.OnDeleteGiftChestFail(www.error);
			}

		}

		/// <summary>
		/// Fetches the arena leaderboard for one grade and passes the reply to the arena panel.
		/// </summary>
		public IEnumerator ArenaLeaderboard(ArenaGrade arenaGrade)
		{
			string createPath = "leaderboard";
			// The grade appears in the path through its ToString text, after the fixed "arena"
			// segment.
			Uri uri = new Uri(String.Format("https://{0}/{1}/{2}", BuildPath2(createPath), "arena", arenaGrade.ToString()));

			ArenaLeaderboardRequest albr =
			new ArenaLeaderboardRequest(
				arenaGrade
			);

			string bodyJson = JsonUtility.ToJson(albr);

			byte[] contentHash = AWS4SignerBase.CanonicalRequestHashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(bodyJson));
			string contentHashString = AWS4SignerBase.ToHexString(contentHash, true);	

			var headers = new Dictionary<string, string>
			{
				{ "X-Amz-Content-SHA256",			contentHashString},
				{ "content-length",	bodyJson.Length.ToString()},
				{ "content-type",	"application/json"},
				{ "X-Amz-Security-Token", awsToken},
				{ "identityId", credentials.GetIdentityId() },				
				{ "awsToken", awsToken}
			};	

			AWS4SignerForPOST signer = new AWS4SignerForPOST
			{
				EndpointUri = uri,
				HttpMethod = "POST",
				Service = "execute-api",
				Region = apiGatewayRegion
			};	

			var authorization = signer.ComputeSignature(headers, string.Empty, contentHashString, awsKey, awsSecret);
			headers.Add("Authorization", authorization);		
	
			byte[] payloadBytes = Encoding.UTF8.GetBytes(bodyJson);
			headers.Remove("Host");
			var www = new WWW(uri.AbsoluteUri, payloadBytes, headers);
			yield return www;
			
			LobbyManager lm = GameObject.FindGameObjectWithTag("LobbyManager").GetComponent<LobbyManager>(); // need reference temporarily
			if (string.IsNullOrEmpty(www.error)) 
			{
				APIResponse ar = JsonConvert.DeserializeObject<APIResponse>(www.text);
				if(ar.code.Equals("GETARENALEADERBOARDSUCCESS"))
				{					
					lm.lum.panel_arena.OnArenaLeaderboardSuccess(ar);
				}				
				else
				{
					lm.lum.panel_arena.OnArenaLeaderboardFail(ar);
				}
			}
			else
			{
				UnityEngine.Debug.Log ("Error: " + www.error);
				lm.lum.panel_arena.OnArenaLeaderboardFail(www.error);
			}

		}

		/// <summary>
		/// Loads one arena player's data by id. Any code other than GETARENAPLAYERSUCCESS is
		/// reported as a failure.
		/// </summary>
		public IEnumerator GetArenaPlayer(string arenaPlayerId)
		{
			string createPath = "arena";
			Uri uri = new Uri(String.Format("https://{0}/{1}/{2}", BuildPath2(createPath), "player", arenaPlayerId));

			ArenaPlayerRequest apr = new ArenaPlayerRequest(
				arenaPlayerId
			);

			string bodyJson = JsonUtility.ToJson(apr);

			byte[] contentHash = AWS4SignerBase.CanonicalRequestHashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(bodyJson));
			string contentHashString = AWS4SignerBase.ToHexString(contentHash, true);	

			var headers = new Dictionary<string, string>
			{
				{ "X-Amz-Content-SHA256",			contentHashString},
				{ "content-length",	bodyJson.Length.ToString()},
				{ "content-type",	"application/json"},
				{ "X-Amz-Security-Token", awsToken},
				{ "identityId", credentials.GetIdentityId() },				
				{ "awsToken", awsToken}
			};	

			AWS4SignerForPOST signer = new AWS4SignerForPOST
			{
				EndpointUri = uri,
				HttpMethod = "POST",
				Service = "execute-api",
				Region = apiGatewayRegion
			};	

			var authorization = signer.ComputeSignature(headers, string.Empty, contentHashString, awsKey, awsSecret);
			headers.Add("Authorization", authorization);		
	
			byte[] payloadBytes = Encoding.UTF8.GetBytes(bodyJson);
			headers.Remove("Host");
			var www = new WWW(uri.AbsoluteUri, payloadBytes, headers);
			yield return www;
			
			LobbyManager lm = GameObject.FindGameObjectWithTag("LobbyManager").GetComponent<LobbyManager>(); // need reference temporarily
			if (string.IsNullOrEmpty(www.error)) 
			{
				APIResponse ar = JsonConvert.DeserializeObject<APIResponse>(www.text);
				if(ar.code.Equals("GETARENAPLAYERSUCCESS"))
				{					
					lm.lum.panel_arena.OnGetArenaPlayerSuccess(ar);
				}
				else
				{
					lm.lum.panel_arena.OnGetArenaPlayerFail(ar);
				}
			}
			else
			{
				UnityEngine.Debug.Log ("Error: " + www.error);
				lm.lum.panel_arena.OnGetArenaPlayerFail(www.error);
			}

		}

		/// <summary>
		/// Looks up a transaction record for apiName and refer and passes it to callback.
		/// </summary>
		public IEnumerator GetTransaction(string apiName, string refer, Action<DDBTransaction> callback)
		{
			string createPath = "transaction";
			Uri uri = new Uri(String.Format("https://{0}", BuildPath(createPath)));

			TransactionRequest transactionRequest = 
			new TransactionRequest(
				PlayerManager.Instance.playerData.PlayerId,
				apiName,
				refer,
				awsToken
			);
			
			string bodyJson = JsonUtility.ToJson(transactionRequest);

			byte[] contentHash = AWS4SignerBase.CanonicalRequestHashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(bodyJson));
			string contentHashString = AWS4SignerBase.ToHexString(contentHash, true);	

			var headers = new Dictionary<string, string>
			{
				{ "X-Amz-Content-SHA256",			contentHashString},
				{ "content-length",	bodyJson.Length.ToString()},
				{ "content-type",	"application/json"},
				{ "X-Amz-Security-Token", awsToken},
				{ "identityId", credentials.GetIdentityId() },				
				{ "awsToken", awsToken}
			};	

			AWS4SignerForPOST signer = new AWS4SignerForPOST
			{
				EndpointUri = uri,
				HttpMethod = "POST",
				Service = "execute-api",
				Region = apiGatewayRegion
			};	

			var authorization = signer.ComputeSignature(headers, string.Empty, contentHashString, awsKey, awsSecret);
			headers.Add("Authorization", authorization);		
	
			byte[] payloadBytes = Encoding.UTF8.GetBytes(bodyJson);
			headers.Remove("Host");
			var www = new WWW(uri.AbsoluteUri, payloadBytes, headers);
			
			yield return www;
			
			if (string.IsNullOrEmpty(www.error)) 
			{
				APIResponse ar = JsonConvert.DeserializeObject<APIResponse>(www.text);

				if(ar.code.Equals("GETTRANSACTIONSUCCESS"))
				{
					// transaction 
					DDBTransaction tx = JsonConvert.DeserializeObject<DDBTransaction>(ar.record);
					// callback runs only on GETTRANSACTIONSUCCESS. On any other code or a
					// transport error it never runs, so callers cannot wait on it to learn about a
					// failure.
					callback(tx);
				}
				else if(ar.code.Equals("GETTRANSACTIONFAIL"))
				{
				}
			}	
			else 	// Request Fail
			{
				UnityEngine.Debug.Log ("Error: " + www.error);				
			}
		}
		#region wwwsender
		// Request 보내는 양식
		private string BuildPath(string suffixUrl) {
			const string protocol = "://";

			// APIGateway URL이 https로 시작해던, http 로 시작해던 호스트 시작 부분을 가져옴
			int idx1 = apiGatewayUrl.IndexOf(protocol, 0, "https://".Length);
			// "://" is searched for only within the first eight characters. The configured hosts
			// have no scheme, so idx1 is -1 and the host is read from index 0.
			int begin_idx = idx1 == -1 ? 0 : idx1 + protocol.Length;
			// URL 끝에 '/' 가 붙는 경우 마지막 '/'는 삭제하고 가져옴
		    int end_idx = apiGatewayUrl.Length + (apiGatewayUrl.EndsWith("/") ? -1 : 0);
			// With begin_idx 0 and a 19-character host such as "api-gateway.example", Substring(0,
			// 19) returns the whole host before stage and suffix are joined to it.
			return String.Concat( 
				apiGatewayUrl.Substring(begin_idx, end_idx),
			    "/",
			    stage, "/", suffixUrl
			);
		}

		/// <summary>
		/// Same construction as BuildPath, applied to apiGatewayUrl2. For example,
		/// "api-gateway2.example", "prod" and "shop" give "api-gateway2.example/prod/shop".
		/// </summary>
		private string BuildPath2(string suffixUrl) {
			const string protocol = "://";

			// APIGateway URL이 https로 시작해던, http 로 시작해던 호스트 시작 부분을 가져옴
			int idx1 = apiGatewayUrl2.IndexOf(protocol, 0, "https://".Length);
			// The "://" search runs again here instead of reusing idx1, and gives the same start
			// index.
			int begin_idx = idx1 == -1 ? 0 : apiGatewayUrl2.IndexOf(protocol, 0, "https://".Length) + protocol.Length;
			// URL 끝에 '/' 가 붙는 경우 마지막 '/'는 삭제하고 가져옴
		    int end_idx = apiGatewayUrl2.Length + (apiGatewayUrl2.EndsWith("/") ? -1 : 0);
			return String.Concat( 
				apiGatewayUrl2.Substring(begin_idx, end_idx),
			    "/",
			    stage, "/", suffixUrl
			);
		}


		private void Send(WWW www, UnityAction<WWW> callback) {
			StartCoroutine(SendCoroutine(www, callback));
		}

		/// <summary>
		/// Suspends until the request finishes or fails, then hands the same WWW to the callback,
		/// which checks error itself.
		/// </summary>
		private IEnumerator SendCoroutine(WWW www, UnityAction<WWW> callback) {
			yield return www;
			// The callback runs on the main thread in a coroutine step, so it may update Unity
			// objects directly.
			callback(www);
		}
		#endregion

		// 데이터 넣는곳
		private void SyncSuccessCallback(object sender, SyncSuccessEventArgs e) {
			// Logs the key and new value of each record that the sync changed.
			List<Amazon.CognitoSync.SyncManager.Record> updatedRecords = e.UpdatedRecords;
			for (int i= 0; i < updatedRecords.Count; i++) {
				UnityEngine.Debug.Log(updatedRecords[i].Key + " was updated: " + updatedRecords[i].Value);
			}
			
			// Clearing the flag marks the sync attempt as finished.
			sync = false;
		}

		/// <summary>
		/// Logs the sync exception. The flag is then cleared just as it is on success.
		/// </summary>
		private void SyncFailureCallback(object sender, SyncFailureEventArgs e) {
		 UnityEngine.Debug.Log(e.Exception.ToString());
			
			// Both outcomes reset sync, so the flag is never left set once a sync callback has
			// run.
			sync = false;
		}
	}
}
