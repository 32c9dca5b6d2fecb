/*
 * Central scene coordinator: it registers itself in Controllers, connects the Tapjoy Java SDK and
 * tracks a single Escape-key target that other windows set and clear. Screens are shown and hidden
 * by moving their transforms to the origin or off-screen, not by activating them. Chip, score,
 * rating and subscription changes are applied to the local player first. They are then sent as GET
 * requests whose k parameter is built by MakeSignature, and results come back through callbacks or
 * error windows. CongDayController is the daily-bonus popup, which arms and clears that Escape
 * target itself.
 */
using UnityEngine;
using System.IO;
using System.Collections;
using System.Security.Cryptography;
using System.Text;
using System;

/// <summary>
/// Daily-bonus popup spawned by ShowBonusWindow; Start makes Close the Escape target, so Escape and
/// its own button both disarm the back state and destroy the popup.
/// </summary>
public class CongDayController : MonoBehaviour {
    public SpriteText ChipsText;
    void Start()
    {
        Controllers.director.SetBackState(gameObject, "Close");
    }
    public void Close()
    {
        Controllers.director.PopBackState();
        Destroy(gameObject);
    }
}

public class Director : MonoBehaviour {
  public GameObject FirstPlayDialog;
  public GameObject MainMenu;
  public GameObject GameHelp;
  public GameObject SetBet;
  public Transform WaitForLoginWnd;
  public Transform WaitForOpponentWnd;
  public Transform WaitingWnd;
  public GameObject MultiDesk;
  public SpriteText ChipsText;

  public GameObject ErrorWindow;
  /// <summary>
  /// Z offset for error windows; each new window is placed at -20 minus this value, and the value
  /// then grows by 0.01, so each window lands 0.01 further toward negative z than the last.
  /// </summary>
  public float ErrorLevel;

  public GameObject Shade;

  public GameObject DailyBonus;

  private GameObject prevStageForHelp;
  private bool prevFriendsVisibility;

  /// <summary>
  /// Single-slot back target: the object and method name Escape will invoke. A new SetBackState
  /// overwrites the previous target rather than stacking it, and isBackStateFresh says whether the
  /// slot is still armed.
  /// </summary>
  private GameObject backStateGO;
  private string backStateMethod;
  private bool isBackStateFresh;

  public AndroidJavaClass tapjoyConnect;
  public AndroidJavaObject tapjoyConnectInstance;
  public AndroidJavaObject currentActivity;
  public string TJ_AppID = "YOUR_TAPJOY_APP_ID";
  public string TJ_AppSecretKey = "YOUR_TAPJOY_SECRET_KEY";

  public bool NoSplashScreen = false;
	
	/// <summary>
	/// Allocates the six combination flags before anything else can use them; without
	/// NoSplashScreen, BeginApp is not called here and must come from the splash path.
	/// </summary>
	void Start () {
	    Controllers.director = this;
    Controllers.AlreadyUsedCombinations = new bool[6];
	  TapJoyConnect();
    InitInAppPurchaseAndBilling();
    if (NoSplashScreen)
      BeginApp();
	}

  /// <summary>
  /// Attaches the thread to the Java VM, enables SDK logging, fetches the Unity activity, requests
  /// a connection with the app ID and key, then keeps the SDK's singleton instance. It uses
  /// Android-only JNI classes.
  /// </summary>
  private void TapJoyConnect()
  {
    JavaVM.AttachCurrentThread();

    AndroidJavaClass tapjoyLog = new AndroidJavaClass("com.tapjoy.TapjoyLog");
    tapjoyLog.CallStatic("enableLogging", true);

    AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
    currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

    tapjoyConnect = new AndroidJavaClass("com.tapjoy.TapjoyConnect");

    tapjoyConnect.CallStatic("requestTapjoyConnect", currentActivity, TJ_AppID, TJ_AppSecretKey);
    tapjoyConnectInstance = tapjoyConnect.CallStatic<AndroidJavaObject>("getTapjoyConnectInstance");
  }

  private void InitInAppPurchaseAndBilling()
  {
  }
	// Update is called once per frame
	void Update () {
    // Escape fires the armed back target once; with nothing armed, it quits only when the main
    // menu sits at the origin, that is, when the menu is the visible screen.
    if (Input.GetKeyDown(KeyCode.Escape))
    {
      if (isBackStateFresh)
      {
        // Cleared before SendMessage so the handler can re-arm the slot with its own SetBackState
        // call without that call being undone afterwards.
        isBackStateFresh = false;
        backStateGO.SendMessage(backStateMethod);
      }
      else
      {
        if (MainMenu.transform.position.x == 0)
        {
          if (MainMenu.transform.position.y == 0)
            Application.Quit();
        }
      }
    }
	}

  /// <summary>
  /// On the first launch it stores IsFirstPlay and shows the first-play dialog instead of the menu;
  /// later launches show the menu and place the chips counter. The menu is initialised here only on
  /// the splash path, because with NoSplashScreen the menu's own Start calls Init.
  /// </summary>
  public void BeginApp()
  {
    if (!PlayerPrefs.HasKey("IsFirstPlay"))
    {
      PlayerPrefs.SetInt("IsFirstPlay", 1);
      FirstPlayDialog.transform.position = Vector3.zero;
    }
    else
    {
      MainMenu.transform.position = Vector3.zero;
      ChipsText.gameObject.transform.position = new Vector3(-34.1f,27.7f,-1.6f);
      if (!NoSplashScreen)
        Controllers.mainMenuController.Init();
    }
    Controllers.soundController.PlayMusic(0, false);
  }
  /// <summary>
  /// bsMethodName is delivered to bsGO via SendMessage, so it must name a method on a component of
  /// that object.
  /// </summary>
  public void SetBackState(GameObject bsGO, string bsMethodName)
  {
    backStateGO = bsGO;
    backStateMethod = bsMethodName;
    isBackStateFresh = true;
  }
  /// <summary>
  /// Only disarms; the stored object and method stay but will not fire until SetBackState is called
  /// again.
  /// </summary>
  public void PopBackState()
  {
    isBackStateFresh = false;
  }
  /// <summary>
  /// Moves the calling screen to y -100, remembers and hides the players list, then shows help page
  /// key. HelpClose restores exactly these saved values.
  /// </summary>
  public void ShowHelpWithOption(int key, GameObject currStage)
  {
    prevStageForHelp = currStage;
    prevStageForHelp.transform.position = new Vector3(0,-100,0);
    prevFriendsVisibility = Controllers.PLController.Visible;
    Controllers.PLController.Visible = false;

    GameHelp.transform.position = Vector3.zero; 
    Controllers.helpController.ShowHelp(key);
  }
  public void HelpClose()
  {
    GameHelp.transform.position = new Vector3(100,0,0);
    prevStageForHelp.transform.position = Vector3.zero;
    Controllers.PLController.Visible = prevFriendsVisibility;
  }
  /// <summary>
  /// simpleWaiting selects the generic window; otherwise isLoginWaiting selects login or opponent
  /// waiting. Each window appears at z -17, and a new shade instance is stored in _waitingShade for
  /// HideWaitingScreen to destroy.
  /// </summary>
  public void ShowWaitingScreen(bool isLoginWaiting = true, bool simpleWaiting = false)
  {
    if (simpleWaiting)
    {
      WaitingWnd.position = new Vector3(0,0,-17);
    }
    else
    {
      if (isLoginWaiting)
        WaitForLoginWnd.position = new Vector3(0,0,-17);
      else
        WaitForOpponentWnd.position = new Vector3(0,0,-17);
    }
    _waitingShade = Instantiate(Shade, new Vector3(0,0,16.95f), Quaternion.identity) as GameObject;

  }
  /// <summary>
  /// Moves the selected window down to y -200 and destroys the shade created by ShowWaitingScreen.
  /// </summary>
  public void HideWaitingScreen(bool isLoginWaiting = true, bool simpleWaiting = false)
  {
    if( simpleWaiting )
    {
      WaitingWnd.position = new Vector3(0,-200,0);
    }
    if (isLoginWaiting)
      WaitForLoginWnd.position = new Vector3(0,-200,0);
    else
      WaitForOpponentWnd.position = new Vector3(0,-200,0);
    Destroy(_waitingShade);
  }
  /// <summary>
  /// Each call spawns a new popup; for example, bonus "500" shows "500 chips!".
  /// </summary>
  public void ShowBonusWindow(string bonus)
  {
    CongDayController cc = ((GameObject)Instantiate(DailyBonus)).GetComponent<CongDayController>();
    cc.ChipsText.Text = bonus + " chips!";
  }

  /// <summary>
  /// ORs the new tier's value into the current subscription value so existing tiers are kept, and
  /// hands the combined int to the request coroutine.
  /// </summary>
  public void ChangeSubscribe(ServerClasses.SubscribeType newSubscribe)
  {
    StartCoroutine(ChangeSubscribeRequest((int)Controllers.PLController.Me.Subscribe | (int)newSubscribe));
  }

  /// <summary>
  /// The combined value is applied locally and the lobby switched before the server is contacted;
  /// the lobby switch runs only when the combined value equals exactly one of the three tier
  /// values.
  /// </summary>
  IEnumerator ChangeSubscribeRequest(int newSub)
  {
    Controllers.PLController.Me.Subscribe = (ServerClasses.SubscribeType)newSub;
    switch (Controllers.PLController.Me.Subscribe) {
    case ServerClasses.SubscribeType.Silver:
      Controllers.multiplayerLobby.SwitchToVipSilver();
      break;
    case ServerClasses.SubscribeType.Gold:
      Controllers.multiplayerLobby.SwitchToVipGolden();
      break;
    case ServerClasses.SubscribeType.Platinum:
      Controllers.multiplayerLobby.SwitchToVipPlatinum();
      break;
    }
    // Nonce from 100 to 99999, because the int overload's upper bound is exclusive. It goes both
    // into the query and into the signed string, so signatures differ between requests.
    int rnd = UnityEngine.Random.Range(100, 100000); 
    WWW subsReq = new WWW(Controllers.ServerAddress + "farkle.php?m=11" + 
        "&uid=" + Controllers.PLController.Me.uid + 
        "&st=" + newSub + 
        "&r=" + rnd +
        "&k=" + MakeSignature(Controllers.Secret + rnd + Controllers.PLController.Me.uid + newSub) );

    yield return subsReq;

    Debug.Log(newSub);

    // On a network error or any non-empty reply, the combined value is kept in PlayerPrefs under
    // sbsc as value:signature, signed over uid followed by value; an empty reply counts as success
    // and removes that record.
    if (!string.IsNullOrEmpty(subsReq.error)) {
      ShowError( "Cannot connect to the server", "Connection Error");
      // saving subscribe to the PlayerPrefs
      PlayerPrefs.SetString("sbsc", newSub + ":" + MakeSignature(Controllers.PLController.Me.uid.ToString() + newSub.ToString()));
    }
    else {
      if (subsReq.text != string.Empty) 
      {
        ShowError( "Something went wrong...", "Unknown Error");
        // saving subscribe to the PlayerPrefs
        PlayerPrefs.SetString("sbsc", newSub + ":" + MakeSignature(Controllers.PLController.Me.uid.ToString() + newSub.ToString()));
      }
      else
      {
        if (PlayerPrefs.HasKey("sbsc"))
        {
          PlayerPrefs.DeleteKey("sbsc");
        }
      }
    }
  }

  /// <summary>
  /// Applies the difference locally and refreshes the counter at once, then sends the new absolute
  /// total rather than the difference. When not logged in nothing happens and onUpdate is never
  /// called.
  /// </summary>
  public void UpdateChips(int difference, GameCallbackInt onUpdate = null)
  {
    if (FB_Controller.IsLoggedIn)
    {
      Controllers.PLController.Me.ChipsCount += difference;
      ChipsText.Text = Controllers.PLController.Me.ChipsCount.ToString();
      StartCoroutine(UpdatePlayerData(Controllers.PLController.Me.uid, 0, Controllers.PLController.Me.ChipsCount, onUpdate));
    }
  }
  /// <summary>
  /// Only a score higher than the stored best is saved and sent; equal or lower scores are ignored.
  /// </summary>
  public void UpdateScore(int newScore, GameCallbackInt onUpdate = null)
  {
    if (FB_Controller.IsLoggedIn)
    {
      if (newScore > Controllers.PLController.Me.Score)
      {
        Controllers.PLController.Me.Score = newScore;
        StartCoroutine(UpdatePlayerData(Controllers.PLController.Me.uid, 1, newScore, onUpdate));
      }
    }
  }
  /// <summary>
  /// For the local player, the rating moves by one either way and wins grow by one on a win,
  /// computed here; for any other uid, the caller's newRaiting and newWins are sent as given.
  /// </summary>
  public void UpdateRaiting(long uid, bool isWinner, int newRaiting = 0, int newWins = 0)
  {
    if (FB_Controller.IsLoggedIn)
    {
      if (Controllers.PLController.Me.uid == uid)
      {
        Controllers.PLController.Me.Raiting += (isWinner) ? 1 : -1;
        Controllers.PLController.Me.TotalWins += (isWinner) ? 1 : 0;

        StartCoroutine( UpdateWinsAndRaiting(uid, Controllers.PLController.Me.Raiting, Controllers.PLController.Me.TotalWins));
      }
      else
        StartCoroutine( UpdateWinsAndRaiting(uid, newRaiting, newWins));
    }
  }

  /// <summary>
  /// scoreType 0 uses request mode 4 and any other value uses mode 3. onUpdate receives 0 when the
  /// reply equals the signature of secret, count and a fixed phrase, 1 for any other reply, and 2
  /// on a network error; without a callback the reply is ignored.
  /// </summary>
  private IEnumerator UpdatePlayerData(long uid, byte scoreType, int cnt, GameCallbackInt onUpdate)
  {
    // The signed string is secret, then count, then the local player's uid, concatenated with no
    // separators.
    WWW updReq = new WWW(Controllers.ServerAddress + "farkle.php?m=" + ((scoreType == 0) ? 4 : 3) + "&uid=" + uid +
        "&c=" + cnt +
        "&k=" + MakeSignature(Controllers.Secret + cnt + Controllers.PLController.Me.uid));
    yield return updReq;
    if( onUpdate != null )
    {
        if (string.IsNullOrEmpty(updReq.error))
        {
            if (updReq.text == MakeSignature(Controllers.Secret + cnt + "hello world"))
            {
                onUpdate(0);
            }
            else
            {
                onUpdate(1);
            }
        }
        else
        {
            ShowError("Cannot connect to the server", "Connection Error");
            onUpdate(2);
        }
    }
  }

  /// <summary>
  /// Mode 41 sends rating and total wins, signed over a fixed salt, rating, wins and uid in that
  /// order; errors only open a window and there is no callback.
  /// </summary>
  private IEnumerator UpdateWinsAndRaiting(long uid, int raiting, int totalWins)
  {
    Debug.Log("[UpdateWINS] uid: " + uid + 
                                    " raiting: " + raiting +
                                    " totalWins: " + totalWins);
    WWW updReq = new WWW(Controllers.ServerAddress + "farkle.php?m=" + 41 + "&uid=" + uid +
                              "&c=" + raiting + "&w=" + totalWins + 
                              "&k=" + MakeSignature("YOUR_RATING_SALT" + raiting + totalWins + uid));
    yield return updReq;
    Debug.Log("[UpdateWINS] updReq: " + updReq.text);
    if (!string.IsNullOrEmpty(updReq.error))
    {
      ShowError("Cannot connect to the server", "Connection Error");
    }

  }

  
  /// <summary>
  /// The three overloads differ only in caption and close callback; each creates a new window
  /// stacked by ErrorLevel.
  /// </summary>
  public void ShowError(string message)
  {
    MessageController mc = ((GameObject)Instantiate(ErrorWindow, new Vector3(0,0,-20-ErrorLevel), Quaternion.identity)).GetComponent<MessageController>();

    mc.CreateWindow(message, string.Empty, null);
    ErrorLevel += 0.01f;
  }

  public void ShowError(string message, string caption)
  {
    MessageController mc = ((GameObject)Instantiate(ErrorWindow, new Vector3(0,0,-20-ErrorLevel), Quaternion.identity)).GetComponent<MessageController>();
    mc.CreateWindow(message, caption, null);
    ErrorLevel += 0.01f;
  }

  public void ShowError(string message, string caption, GameCallback onClose)
  {
    MessageController mc = ((GameObject)Instantiate(ErrorWindow, new Vector3(0,0,-20-ErrorLevel), Quaternion.identity)).GetComponent<MessageController>();
    mc.CreateWindow(message, caption, onClose);
    ErrorLevel += 0.01f;
  }
  
  /// <summary>
  /// MD5 over the UTF-8 bytes, written as 32 lowercase hex characters, two per byte; reply checks
  /// compare against this exact format.
  /// </summary>
  public static string MakeSignature(string data)
  {
    byte[] bytes = Encoding.UTF8.GetBytes(data);
    MD5 md5Service = MD5.Create();
    md5Service.ComputeHash(bytes);

    StringBuilder hash = new StringBuilder();
    for (int i = 0; i < md5Service.Hash.Length; i++)
    {
      hash.Append(md5Service.Hash[i].ToString("X2"));
    }

    return hash.ToString().ToLower();
  }

  /// <summary>
  /// Shade created by ShowWaitingScreen; null until the first call.
  /// </summary>
  private GameObject _waitingShade;
}
