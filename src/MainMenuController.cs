/*
 * Main menu screen: it registers itself, listens for Facebook auth results, and in Init decides
 * which buttons work from the login state and the chip count. Play actions hide the menu by moving
 * it to y -100 and show the desk or the lobby. Login disables its button for three seconds while
 * the auth request runs. Auth success and failure both rerun Init; failure also hides the waiting
 * screen and shows an error.
 */
using UnityEngine;

public class MainMenuController : MonoBehaviour {
  public UIButton PlayChipsBtn;
  public UIButton PlayWOBtn;
  public UIButton JoinVipBtn;
  public UIButton LoginWithFBBtn;
  public GameObject GameDesk;
  public GameObject MultiDesk;
  public GameObject ByeChipsWind;
  public MultiplayerLobbyController MultiplayerLobby;

  public bool IsFirstPlayer;
  
  public BannerCustomLoader bannerLoader;
	// Use this for initialization
	void Start () 
  {
    Controllers.mainMenuController = this;
    FB_Controller.OnAuthCallback += OnAuth;
    FB_Controller.OnAuthError += OnError;
    FB_Controller.OnAuthTimeout += OnError;
    if (Controllers.director.NoSplashScreen)
      Init();
	}

  /// <summary>
  /// Can run repeatedly: it looks up the Banner object only while no loader is set, loads a banner
  /// only if none was shown, and recomputes the buttons. Logged out, only login is enabled, with
  /// its animation playing. Logged in with fewer than 10 chips, both play buttons are disabled but
  /// VIP joining stays enabled.
  /// </summary>
  public void Init()
  {
    if (bannerLoader == null)
      bannerLoader = GameObject.Find("Banner").GetComponent<BannerCustomLoader>();
    if (bannerLoader != null && bannerLoader.HasBeenShowed == false)
        bannerLoader.LoadNewOne();
    LoginWithFBBtn.controlIsEnabled = !FB_Controller.IsLoggedIn;
    PlayWOBtn.controlIsEnabled = JoinVipBtn.controlIsEnabled = PlayChipsBtn.controlIsEnabled = FB_Controller.IsLoggedIn;
    if (!FB_Controller.IsLoggedIn)
    {
      LoginWithFBBtn.animation.Play();

    }
    else
    {
      if (Controllers.PLController != null && Controllers.PLController.Me != null && Controllers.PLController.Me.ChipsCount < 10)
      {
        PlayChipsBtn.controlIsEnabled = false;
        PlayWOBtn.controlIsEnabled = false;
      }
      LoginWithFBBtn.animation.Stop();

    }
    Controllers.PLController.Visible = true;
  }

  public void HelpLeftClick()
  {
    Controllers.director.ShowHelpWithOption(2, gameObject);
  }
  
  public void HelpRightClick()
  {
    Controllers.director.ShowHelpWithOption(4, gameObject);
  }

  /// <summary>
  /// Spawns a fresh desk for a solo game started with false and moves the menu out of view.
  /// </summary>
  public void PlaySolo()
  {
    GameObject desk = (GameObject)Instantiate(GameDesk.gameObject);
    desk.GetComponent<DeskController>().StartSingleGame(false);
    transform.position = new Vector3(0,-100,0);
  }

  public void PlayMulti()
  {
    MultiplayerLobby.transform.position = Vector3.zero;
    MultiplayerLobby.Init();
    transform.position = new Vector3(0,-100,0);
  }

  public void PlayChips()
  {
    Controllers.setBetController.Show();
  }
  public void LoginWithFB()
  {
    LoginWithFBBtn.controlIsEnabled = false;
    LoginWithFBBtn.animation.Stop();
    // After 3 seconds the button comes back only if login has not completed, so a stalled attempt
    // can be retried.
    Invoke("ActivateLoginBtn", 3);
    Controllers.director.ShowWaitingScreen(true);

    FB_Controller.FB_Auth1();
  }
  public void ActivateLoginBtn()
  {
    if (!FB_Controller.IsLoggedIn)
    {
      LoginWithFBBtn.controlIsEnabled = true;
      LoginWithFBBtn.animation.Play();
    }
  }
  public void MoreChips()
  {
    if (!FB_Controller.IsLoggedIn)
    {
      Controllers.director.ShowError("You must login with Facebook first.", "Error");
    }
    else
      Instantiate(ByeChipsWind);
  }
  public void JoinVIP()
  {
    MultiplayerLobby.transform.position = Vector3.zero;
    // Opens the lobby on table type 1, the silver room.
    MultiplayerLobby.Init(1);
    transform.position = new Vector3(0,-100,0);
  }
  private void OnAuth()
  {
    Init();
  }
  private void OnError()
  {
    Init();
    Controllers.director.HideWaitingScreen(true);
    Controllers.director.ShowError("Authentication failed!", "Facebook Error");

  }

  /// <summary>
  /// Opens the loaded banner's link in an Android web view; it relies on bannerLoader having been
  /// set by Init.
  /// </summary>
  public void Banner()
  {
    EtceteraAndroid.showWebView( "Advertising", bannerLoader.linkURL );
  }

}
