using UnityEngine;
using System.Collections;

/// <summary>
/// Holds Facebook login state for the whole game. FB_Auth logs in through the browser and polls the
/// server. FB_Auth1 uses the native Android dialog and finishes through the events subscribed in
/// the static constructor.
/// </summary>
public static class FB_Controller
{
	public static string Unity_Token; 	// Unity-токен для запроса на получения access_token на сервере
	public static string Access_Token; 	// Access-токен Facebook
	public static string App_ID; 		// ID приложения в Facebook

	/// <summary>
	/// Колбэк для вызова, когда зашли в Facebook
	/// </summary>
	public static GameCallback OnAuthCallback;
	/// <summary>
	/// Колбэк для вызова, когда произошла ошибка при получении Facebook аккаунта
	/// </summary>
	public static GameCallback OnAuthError;
	/// <summary>
	/// Колбэк для вызова, когда наступил таймаут ожидания ответа от Facebook
	/// </summary>
	public static GameCallback OnAuthTimeout;

	public static bool isLoggedIn = false;
	/// <summary>
	/// Setting the property also keeps loggedInObj non-null exactly while logged in. Writing
	/// isLoggedIn directly skips that.
	/// </summary>
	public static bool IsLoggedIn { get { return isLoggedIn; } set { isLoggedIn = value; loggedInObj = value ? new object () : null; } }

	private static object loggedInObj = null;

    static FB_Controller ()
    {
       App_ID = "YOUR_FACEBOOK_APP_ID";
       // Subscribed once, on first use of the class. Results of FB_Auth1 reach OnLoginOK or
       // OnLoginErr through these events.
       FacebookAndroidManager.authDidFailEvent += new System.Action<string>(OnLoginErr);
       FacebookAndroidManager.authDidSucceedEvent += new System.Action(FacebookAndroidManager_authDidSucceedEvent);
    }

    static void FacebookAndroidManager_authDidSucceedEvent()
    {
        OnLoginOK(FacebookAndroid.getSessionToken());
    }
	
	/// <summary>
	/// Подключиться через Facebook
	/// </summary>
	public static IEnumerator FB_Auth()
	{
		Unity_Token = string.Empty; // Сбрасываем старое значение, если есть и запрашиваем новое со спецстраницы
		WWW uniTReq = new WWW (Controllers.ServerAddress + "farkle.php?m=10");
		yield return uniTReq;
        
		Debug.Log("[FB_Auth] Unity token request finished");
		if (string.IsNullOrEmpty (uniTReq.error) && uniTReq.text != null)
		{
			string[] check = uniTReq.text.Split ('.');
			// Accepted only as exactly one dot with 14 characters before and 8 after, 23
			// characters in all. Anything else leaves Unity_Token empty, and OnAuthError fires.
			if (check.Length == 2 && check[0].Length == 14 && check[1].Length == 8) 
                Unity_Token = uniTReq.text;
			if (Unity_Token != string.Empty) 
			{
                // The same Unity_Token goes into the redirect and into every poll below.
                string url = "https://www.facebook.com/dialog/oauth?client_id=" + App_ID + "&redirect_uri=" + Controllers.ServerAddress + "auth.php?id=" + Unity_Token + "&scope=publish_stream&response_type=token";
                Application.OpenURL(url);

				// Up to 12 polls with a 5 second pause after each failed one, so about a minute
				// plus request time before OnAuthTimeout.
				int attempt = 12;
				do
				{
					WWW atReq = new WWW (Controllers.ServerAddress + "farkle.php?m=0&id=" + Unity_Token);
					yield return atReq;
					if (string.IsNullOrEmpty (atReq.error) && atReq.text != null)
					{
						Access_Token = atReq.text;
						if (!string.IsNullOrEmpty (Access_Token))
						{
							Debug.Log ("Access_token response received");
							// Only the part between the first and second '=' is kept as the token.
							if (Access_Token.Contains ("token")) // Если есть токен, то
							{
								Access_Token = Access_Token.Split ('=')[1];
								// Takes characters 9, 22, 40, 27, 5 and 1 of the token. The token
								// must be at least 41 characters long, or indexing throws.
								Controllers.Secret = "v" + Access_Token[9] + "r" + Access_Token[22] + "a" + Access_Token[40] + "g" + Access_Token[27] + "o" + Access_Token[5] + "v" + Access_Token[1];
																			// Задаем специальный Secret токен для уникального определения
																			// аккаунта Facebook и сохранения на нашем сервере
								Debug.Log ("Succesfull! Invoking callbacks..");
                                IsLoggedIn = true;
								if (OnAuthCallback != null)
									OnAuthCallback();
							}
							else
							{
								Debug.LogError ("Error! Access_token doesn't contains a key value. Invoking OnAuthError callbacks..");
                                IsLoggedIn = false;
								if (OnAuthError != null)
									OnAuthError();
							}
							// Any non-empty answer ends polling, with or without a token, so
							// attempt stays above zero and the timeout branch is skipped. An empty
							// answer or a request error costs one attempt.
							break;
						}
					}
					attempt--;
					yield return new WaitForSeconds (5.0f);
				} while (attempt > 0);
				
				if (attempt <= 0) // У юзера нет прав для получения access_token'а (не дал доступ или просто не нажал кнопку)
				{
					Debug.LogError ("Error! Recieving access_token was timed out. Invoking OnTimeoutError callbacks..");
                    IsLoggedIn = false;
					if (OnAuthTimeout != null)
						OnAuthTimeout();
				}
			}
			else if (OnAuthError != null)
				OnAuthError();
		}
		else // Пришла та же ошибка, когда не удалось получить access_token
		{
			// Failing to get the Unity token reports the same way as a missing access token.
			Debug.LogError ("Error! Access_token doesn't contains a key value. Invoking OnAuthError callbacks..");
            IsLoggedIn = false;
			if (OnAuthError != null)
				OnAuthError();
		}
	}

    /// <summary>
    /// Returns nothing. The result arrives later through authDidSucceedEvent or authDidFailEvent.
    /// </summary>
    public static void FB_Auth1()
    {
        FacebookAndroid.init(App_ID);
        FacebookAndroid.showLoginDialog(new string[] { "publish_stream" });
    }

    /// <summary>
    /// The session token is used as the access token. Secret is derived as in FB_Auth, so the token
    /// needs at least 41 characters.
    /// </summary>
    public static void OnLoginOK(string mess)
    {
        Access_Token = mess;

        Debug.Log("[OnLoginOK] Session token received"); 

        Controllers.Secret = "v" + Access_Token[9] + "r" + Access_Token[22] + "a" + Access_Token[40] + "g" + Access_Token[27] + "o" + Access_Token[5] + "v" + Access_Token[1];
        // Задаем специальный Secret токен для уникального определения
        // аккаунта Facebook и сохранения на нашем сервере

        Debug.Log("[OnLoginOK] Succesfull! Invoking callbacks..");
        
        Debug.Log("[OnLoginOK] Secret generated"); 

        IsLoggedIn = true;
        if (OnAuthCallback != null)
            OnAuthCallback();

    }

    public static void OnLoginErr(string mess)
    {
        Debug.LogError("Error! Access_token doesn't contains a key value. Invoking OnAuthError callbacks..");
        IsLoggedIn = false;
        if (OnAuthError != null)
            OnAuthError();
    }

    /// <summary>
    /// Опубликовать ссылку на стене Facebook
    /// </summary>
    /// <param name="message">Сообщение</param>
    /// <param name="link">Ссылка</param>
    /// <param name="uid">ID кого постить, если пуст то юзеру</param>
    public static IEnumerator PublishLink(string message, string link = "", long uid = -1)
    {
        Debug.Log("before publish!!");
		// Waits frame by frame. If login never succeeds, the calling coroutine stays suspended
		// forever.
		while(!isLoggedIn)
			yield return null;
        Debug.Log("after yield publish!!");
        // Если ссылка не дана, то ставим ссылку на страницу приложения
		if (link == string.Empty) 
            link = Controllers.AndroidAddress;

        // Если айдишник не дан, то ставим свой
		if (uid == -1) 
            uid = Controllers.PLController.Me.uid;
        
        // Готовим форму для POST запроса при публикации сообщения
		WWWForm postForm = new WWWForm ();
		postForm.AddField ("link", link); // ссылка
		postForm.AddField ("message", message); // сообщение
        postForm.AddField ("access_token", Access_Token); // и access_token для авторизации в Facebook
		// и публикуем все это не хитро
        WWW linkReq = new WWW("https://graph.facebook.com/" + uid + "/feed", postForm);
        Debug.Log("https://graph.facebook.com/" + uid + "/feed");
        yield return linkReq;
        Debug.Log("[PublishLink] Responce: " + linkReq.text);
        // Only a request error shows the dialog. The response text itself is only logged.
        if (!string.IsNullOrEmpty(linkReq.error))
        {
            Controllers.director.ShowError("Error while publishing", "Facebook Error");
        }
    }
}
