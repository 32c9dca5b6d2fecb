/*
 * Drives the sliding players panel. After Facebook sign-in, OnAuth starts GetMyData and
 * GetPlayersData side by side. GetMyData loads the user's profile and server stats. GetPlayersData
 * waits for the friends and all-players loaders, which merge server stats and Facebook names and
 * pictures by uid, then sorts the chosen list and fills the scroll list with avatar items padded
 * with invite items. The scope and sorting setters bump CorrectionNum so existing avatar items
 * redraw. Failed requests go through HandleLoginError, and friends can be sent 100 chips at a
 * time.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using ServerClasses;

public class PlayersListController : MonoBehaviour
{
	public GameObject UserPicTemplate;
	public GameObject InviteFriendsTemplate;
	
	public UIButton ShowHideBtn;
	public Vector3 OpenedPos;
	public Vector3 ClosedPos;
	
	/// <summary>
	/// Holds one item per shown player, plus invite items up to ten slots in all.
	/// </summary>
	public UIScrollList PLContainer = new UIScrollList();
	/// <summary>
	/// Pre-placed avatar items; ChangeScope reuses these before it creates new ones from
	/// UserPicTemplate.
	/// </summary>
	public List<UserPicController> TopPlayers = new List<UserPicController>();
	public List<UIButton> ScrollingButtons = new List<UIButton>();
	
	/// <summary>
	/// Holds the signed-in user and app-using friends with server stats merged in; it is null until
	/// GetFriends parses a response.
	/// </summary>
	public FBFriendList FriendList;
	/// <summary>
	/// Starts as an empty array so ChangeScope and SortPlayerList can read it before GetAllPlayers
	/// fills it.
	/// </summary>
	public FBFriendList AllList = new FBFriendList {data = new FBUser[0]};
	
	public FBUser Me;
	
	/// <summary>
	/// Holds the uid of the friend picked by ActivateSendChipsBut; it is cleared after a successful
	/// transfer.
	/// </summary>
	private string uidToSendChips;
	private int sendChipsListID;
	
	private int myUidIndexInFriends = -1;
	/// <summary>
	/// Change counter that each UserPicController compares with its own copy to decide whether to
	/// redraw; it wraps at 65565, so 65564 plus one becomes 0.
	/// </summary>
	public int CorrectionNum;
	
	private UserPicScope upScope;
	/// <summary>
	/// Setting the scope rebuilds the list through ChangeScope, which already bumps CorrectionNum,
	/// then bumps it once more and notifies listeners.
	/// </summary>
	public UserPicScope UPScope {
		get {
			return upScope;
		}
		set {
			upScope = value;
			
			ChangeScope();
			CorrectionNum = (CorrectionNum + 1)%65565;
			
			if(OnUpdateUserPics != null) {
				OnUpdateUserPics();
			}
		}
	}
	
	private UserPicSorting upSorting;
	/// <summary>
	/// Setting the sorting only bumps the counter and notifies; the SwitchSorting methods call
	/// ChangeScope themselves to re-sort.
	/// </summary>
	public UserPicSorting UPSorting {
		get {
			return upSorting;
		}
		set {
			upSorting = value;
			CorrectionNum = (CorrectionNum + 1)%65565;
			
			if(OnUpdateUserPics != null) {
				OnUpdateUserPics();
			}
		}
	}
	
	public GameCallback OnUpdateUserPics;
	
	private int myUidIndexInAll = -1;

	private bool isOpened=false;
	private bool isVisible;
	/// <summary>
	/// Showing the panel resets it to closed at ClosedPos. Hiding it stops any iTween motion and
	/// moves it off screen. Setting the current value again does nothing.
	/// </summary>
	public bool Visible {
		get {
			return isVisible;
		}
		set {
			if(value != isVisible) {
				isVisible = value;
				if(isVisible) {
					isOpened = false;
					gameObject.transform.position = ClosedPos;
				} else {
					iTween.Stop(gameObject);
					gameObject.transform.position = new Vector3(0,-300,0);
				}
			}
		}
	}
	
	// Use this for initialization
	void Start ()
	{
		// Publishes this instance for the other controllers and hooks OnAuth to sign-in, so
		// loading starts only after authentication.
		Controllers.PLController = this;
		
		FB_Controller.OnAuthCallback += OnAuth;
		
		upScope = UserPicScope.Friends;
		upSorting = UserPicSorting.Chips;
		
		// Both buttons stay disabled until data exist: GetPlayersData enables the panel toggle,
		// and ActivateSendChipsBut enables sending.
		ShowHideBtn.controlIsEnabled = false;
		SendChipsBtn.controlIsEnabled = false;
		
		// Without the IsFirstPlay preference, the panel starts hidden.
		if(!PlayerPrefs.HasKey("IsFirstPlay")) {
			Controllers.PLController.Visible = false;
		}
	}

	void OnAuth() {
		StartCoroutine(GetMyData());
		StartCoroutine(GetPlayersData());
	}
	
	/// <summary>
	/// Runs three requests in sequence: the Facebook profile, the avatar picture, then the game
	/// server's stats for this uid. Each stage runs only if the one before succeeded, and each
	/// failure ends in HandleLoginError. The waiting screen is hidden at the end in every case.
	/// </summary>
	IEnumerator GetMyData() {
		WWW req = new WWW("https://graph.facebook.com/fql?q=SELECT+uid,first_name,pic+FROM+user+WHERE+(uid=me())&access_token=" + FB_Controller.Access_Token);
		yield return req;
		if(string.IsNullOrEmpty(req.error)) {
			FBFriendList meTmp;
			meTmp = JsonMapper.ToObject<FBFriendList>(req.text);
			if(meTmp.data != null) {
				Me = meTmp.data[0];
				
				req = new WWW(Me.pic);
				yield return req;
				
				Me.Avatar = req.texture;
				
				req = new WWW(Controllers.ServerAddress + "farkle.php?m=1&uid=" + Me.uid + "&token=" + FB_Controller.Access_Token);
				yield return req;
				//RESPONSE
				Debug.Log(req.text);
				if(string.IsNullOrEmpty(req.error))
				{
					FBUserScore fbUS = JsonMapper.ToObject<FBUserScore>(req.text);
					
					// Stats are accepted only if the signature over the salt and the fields, in
					// exactly this order, equals the server's k. Reordering or changing the fields
					// makes every check fail.
					if(Director.MakeSignature("SIGNATURE_SALT_PLACEHOLDER"+fbUS.c + fbUS.s2 + fbUS.w +  fbUS.s + fbUS.d + fbUS.r + fbUS.dt) == fbUS.k) {
						Me.ChipsCount = fbUS.c;
						Me.Score = fbUS.s;
						Me.Raiting = fbUS.r;
						Me.TotalWins = fbUS.w;
						Me.LastActivityDay = fbUS.d;
						Me.Subscribe = (SubscribeType)fbUS.s2;
						
						Controllers.director.ChipsText.Text = Me.ChipsCount.ToString();
						// With fewer than 10 chips, both chip-game buttons are disabled.
						if(Me.ChipsCount < 10) {
							Controllers.mainMenuController.PlayChipsBtn.controlIsEnabled = Controllers.mainMenuController.PlayWOBtn.controlIsEnabled = false;
						}
						
						Controllers.director.UpdateScore(PlayerPrefs.GetInt("HighScore_"+0), null);

						// A stored day that differs from the server's dt grants a daily bonus. The
						// tier checks run from lowest to highest, so the highest set flag wins;
						// Silver and Gold together give 300.
						if(Me.LastActivityDay != fbUS.dt) {
							int chipsCnt = 100;
							if((Me.Subscribe & SubscribeType.Silver) == SubscribeType.Silver) {
								chipsCnt = 200;
							}
							if((Me.Subscribe & SubscribeType.Gold) == SubscribeType.Gold) {
								chipsCnt = 300;
							}
							if((Me.Subscribe & SubscribeType.Platinum) == SubscribeType.Platinum) {
								chipsCnt = 400;
							}
							
							Controllers.director.ShowBonusWindow(chipsCnt.ToString());
							Controllers.director.UpdateChips(chipsCnt, null);
							Controllers.mainMenuController.Init();
						}
						// The saved subscription has the form value:signature and is applied only
						// if the signature of uid plus value matches; "2:abc" applies type 2 when
						// the signature of uid followed by "2" equals "abc".
						if(PlayerPrefs.HasKey("sbsc")) {
							string[] tmp = PlayerPrefs.GetString("sbsc").Split(new char[]{':'});
							if(tmp[1] == Director.MakeSignature(Controllers.PLController.Me.uid.ToString()+tmp[0])) {
								Controllers.director.ChangeSubscribe((SubscribeType)Convert.ToInt32(tmp[0]));
							}
						}
						Debug.Log("[PlController] ConfToDis: " + Controllers.mainMenuController.bannerLoader.ConfirmedToDisable);
						if(Controllers.mainMenuController.bannerLoader.ConfirmedToDisable) {
							Controllers.mainMenuController.bannerLoader.LoadNewOne();
						}
					} else {
						HandleLoginError("Invalid game data", "Error");
						Debug.Log("[Friend List] Error 1. Invalid KEY");
					}
				} else {
					HandleLoginError("Cannot connect to the server", "Connection Error");
				}
			} else {
				HandleLoginError("Error recieving game data", "Error");
			}
		} else {
			HandleLoginError("Cannot connect to the server", "Connection Error");
		}
		
		Controllers.director.HideWaitingScreen(true, false);
	}
	
	/// <summary>
	/// Runs both list loaders at once and waits for both, and stops quietly if the friends list is
	/// missing. It then resets to Friends by Chips through the fields, which raises no
	/// notification. Finally it builds the list and opens the panel if the main menu sits at the
	/// origin.
	/// </summary>
	IEnumerator GetPlayersData() {
		Coroutine gFr = StartCoroutine(GetFriends());
		Coroutine gAll = StartCoroutine(GetAllPlayers());
		
		yield return gFr;
		yield return gAll;
		
		if(FriendList == null || FriendList.data == null) {
			yield break;
		}
		
		upScope = UserPicScope.Friends;
		upSorting = UserPicSorting.Chips;
		
		ChangeScope();
		
		ShowHideBtn.controlIsEnabled = true;
		if(Controllers.mainMenuController.transform.position == Vector3.zero && !isOpened) {
			ShowHide();
		}
	}
	
	/// <summary>
	/// Asks Facebook for app-using friends plus the user, then asks the game server for their stats
	/// with a comma list such as "11,22,33". Each server row is copied onto the friend with the
	/// same uid and then removed, and the outer loop stops once every row is matched.
	/// </summary>
	IEnumerator GetFriends() {
		string url = "https://graph.facebook.com/fql?q=SELECT+uid,first_name,pic+FROM+user+WHERE+(uid+IN+(SELECT+uid2+FROM+friend+WHERE+uid1+=+me())+AND+is_app_user=1)+OR+uid=me()&access_token="+FB_Controller.Access_Token;
		
		WWW frReq = new WWW(url);
		yield return frReq;
		
		Debug.Log(frReq.text);
		
		if(string.IsNullOrEmpty(frReq.error)) {
			FriendList = JsonMapper.ToObject<FBFriendList>(frReq.text);
			if(FriendList.error == null) {
				if(FriendList.data != null) {
					string frUids = string.Empty;
					foreach(FBUser fbUser in FriendList.data) {
						frUids += frUids==string.Empty?fbUser.uid.ToString():","+fbUser.uid;
					}
					frReq = new WWW(Controllers.ServerAddress + "farkle.php?m=2&uids="+frUids);
					yield return frReq;
					if(string.IsNullOrEmpty(frReq.error)) {
						FBFriendList fbfl = JsonMapper.ToObject<FBFriendList>(frReq.text);
						if(fbfl.data != null) {
							List<FBUser> tmpFbFlData = new List<FBUser>(fbfl.data);
							for(int i = 0; i<FriendList.data.Length; i++) {
								for(int u = 0; u<tmpFbFlData.Count; u++) {
									if(FriendList.data[i].uid == tmpFbFlData[u].uid) {
										FriendList.data[i].ChipsCount = tmpFbFlData[u].ChipsCount;
										FriendList.data[i].Score = tmpFbFlData[u].Score;
										FriendList.data[i].Raiting = tmpFbFlData[u].Raiting;
										tmpFbFlData.RemoveAt(u);
										break;
									}
								}
								if(tmpFbFlData.Count == 0) {
									break;
								}
							}
						} else {
							HandleLoginError("Error recieving game data", "Error");
						}
					} else {
						HandleLoginError("Cannot connect to the server", "Connection Error");
					}
					
				} else {
					HandleLoginError("Error recieving game data", "Error");
				}
			} else {
				if(FriendList.error != null) {
					// An expired Facebook session gets a restart message; any other Facebook error
					// shows its type and message.
					if(FriendList.error.message.Contains("expired")) {
						HandleLoginError("Facebook session has expired. Please restart application.", "Facebook Error");
					} else {
						HandleLoginError(FriendList.error.type + " " + FriendList.error.message, "Facebook Error");
					}
					yield break;
				} else {
					HandleLoginError("Error recieving game data", "Error");
				}
			}
		} else {
			HandleLoginError("Cannot connect to the server", "Connection Error");
			yield break;
		}
	}
	
	/// <summary>
	/// Fetches the server's players list, then asks Facebook for the names and pictures of those
	/// uids, quoted as in "'11','22'". A body not starting with "{" counts as bad data. Names and
	/// pictures are merged by uid with the same remove-on-match scan as GetFriends.
	/// </summary>
	IEnumerator GetAllPlayers() {
		WWW frReq = new WWW(Controllers.ServerAddress + "farkle.php?m=2");
		yield return frReq;
		
		Debug.Log(frReq.text);
		
		if(string.IsNullOrEmpty(frReq.error)) {
			if(frReq.text.StartsWith("{")) {
				AllList = JsonMapper.ToObject<FBFriendList>(frReq.text);
				if(AllList.data != null) {
					string allPlUids = string.Empty;
					foreach(FBUser fbUser in AllList.data) {
						allPlUids += allPlUids==string.Empty?"'"+fbUser.uid+"'":",'"+fbUser.uid+"'";
					}
					
					frReq = new WWW("https://graph.facebook.com/fql?q=SELECT+uid,first_name,pic+FROM+user+WHERE+uid+IN+(" + allPlUids + ")&access_token="+FB_Controller.Access_Token);
					
					Debug.Log("THIS!!! "+"https://graph.facebook.com/fql?q=SELECT+uid,first_name,pic+FROM+user+WHERE+uid+IN+(" + allPlUids + ")");
					yield return frReq;
					Debug.Log("[GetAllPlayers] Facebook answer: " + frReq.text);
					if(string.IsNullOrEmpty(frReq.error)) {
						if(frReq.text.StartsWith("{")) {
							FBFriendList fbfl = JsonMapper.ToObject<FBFriendList>(frReq.text);
							if(fbfl.data != null) {
								List<FBUser> fbFilData = new List<FBUser>(fbfl.data);
								for(int i = 0; i<AllList.data.Length; i++) {
									for(int u = 0; u<fbFilData.Count; u++) {
										if(AllList.data[i].uid == fbFilData[u].uid) {
											AllList.data[i].pic = fbFilData[u].pic;
											AllList.data[i].first_name = fbFilData[u].first_name;
											
											fbFilData.RemoveAt(u);
											break;
										}
									}
									if(fbFilData.Count == 0) {
										break;
									}
								}
							} else {
								HandleLoginError("Error recieving game data", "Error");
							}
						} else {
							HandleLoginError("Error recieving game data", "Error");
						}
					} else {
						HandleLoginError("Cannot connect to the server", "Connection Error");
					}
				} else {
					HandleLoginError("Error recieving game data", "Error");
				}
			} else {
				HandleLoginError("Error recieving game data", "Error");
			}
		} else {
			HandleLoginError("Cannot connect to the server", "Connection Error");
		}
	}
	
	/// <summary>
	/// Marks the user as signed out, notifies any OnAuthError listeners, resets the main menu and
	/// swaps the waiting screen for an error dialog. It can run more than once per login, because
	/// the three loaders report failures separately.
	/// </summary>
	void HandleLoginError(string message, string caption) {
		FB_Controller.IsLoggedIn = false;
		if(FB_Controller.OnAuthError != null) {
			FB_Controller.OnAuthError();
		}
		Controllers.mainMenuController.Init();
		Controllers.director.HideWaitingScreen(true, false);
		Controllers.director.ShowError(message, caption);
	}
	
	/// <summary>
	/// Bumps the counter, sorts the current list, clears the scroll list and adds one item per
	/// player. Pre-placed TopPlayers are switched back to player mode and reused; the rest come
	/// from UserPicTemplate.
	/// </summary>
	void ChangeScope() {
		CorrectionNum = (CorrectionNum + 1)%65565;
		SortPlayerList();
		
		PLContainer.ClearList(true);
		for(int i = 0; i < (upScope == UserPicScope.Friends? FriendList.data.Length: AllList.data.Length); i++) {
			if(i < TopPlayers.Count) {
				TopPlayers[i].SwitchMode(false);
				TopPlayers[i].ListID = i;
				TopPlayers[i].RetrieveAvatar();
			} else {
				UserPicController upc = PLContainer.CreateItem(UserPicTemplate).gameObject.GetComponent<UserPicController>();
				upc.ListID = i;
				upc.RetrieveAvatar();
			}
		}
		
		// Slots from the player count up to 10 become invite items, so 3 players give 7 invites
		// and 12 players give none.
		for(int i = ((upScope == UserPicScope.Friends)?FriendList.data.Length:AllList.data.Length); i < 10; i++) { 
			if(i <= TopPlayers.Count-1) {
				TopPlayers[i].SwitchMode(true);
			} else {
				PLContainer.CreateItem(InviteFriendsTemplate);
			}
		}
		
		// Scroll buttons are enabled only when more than 7 items are listed, invite items
		// included.
		bool isAreScrolling = (PLContainer.Count>7);
		foreach(UIButton btn in ScrollingButtons) {
			btn.controlIsEnabled = isAreScrolling;
		}
	}
	
	/// <summary>
	/// Sorts a copy of the current scope's array and writes it back, so afterwards ListID values
	/// index the new order.
	/// </summary>
	void SortPlayerList() {
		List<FBUser> FriendListSorted = new List<FBUser>((upScope==UserPicScope.Friends)?FriendList.data:AllList.data);
		
		switch(upSorting) {
		case UserPicSorting.Chips:
			Debug.Log("Check Chips");
			FriendListSorted.Sort(new FBUChipsComparer());
			break;
		case UserPicSorting.Raiting:
			Debug.Log("Check Raiting");
			FriendListSorted.Sort(new FBURaitingComparer());
			break;
		case UserPicSorting.Score:
			Debug.Log("Check Score");
			FriendListSorted.Sort(new FBUScoreComparer());
			break;
		}
		if(upScope == UserPicScope.Friends) { 
			FriendList.data = FriendListSorted.ToArray();
		} else { 
			AllList.data = FriendListSorted.ToArray();
		}
	}
	
	public MeshRenderer SendChipsAvatar;
	public UIButton SendChipsBtn;
	
	/// <summary>
	/// Remembers the friend at this FriendList index, shows their avatar if it is loaded, and
	/// enables and animates the send button.
	/// </summary>
	public void ActivateSendChipsBut(int friendListID) {
		uidToSendChips = FriendList.data[friendListID].uid.ToString();
		sendChipsListID = friendListID;
		if(FriendList.data[friendListID].Avatar != null) {
			SendChipsAvatar.material.mainTexture = FriendList.data[friendListID].Avatar;
		}
		
		SendChipsBtn.controlIsEnabled = true;
		SendChipsBtn.animation.Play();
	}
	
	public void SendChips() {
		if(uidToSendChips != string.Empty) {
			StartCoroutine(SendChipsRequest());
		}
	}
	
	IEnumerator SendChipsRequest() {
		byte[] randBytes = new byte[4];
		new System.Security.Cryptography.RNGCryptoServiceProvider().GetBytes(randBytes);
		// The random value runs from 100 to 999999; for example, a draw of 1000000 leaves 100
		// after the modulo and gives 200.
		int rand = 100 + (int)(BitConverter.ToUInt32(randBytes, 0) % 999900u);
		WWW scReq = new WWW(Controllers.ServerAddress + "farkle.php?m=12&tu="+uidToSendChips+"&fu="+Controllers.PLController.Me.uid+"&r="+rand+"&k="+Director.MakeSignature(Controllers.Secret+rand+Controllers.PLController.Me.uid+uidToSendChips));
		
		yield return scReq;
		
		Debug.Log(scReq.text);
		
		// Success means no error and an empty body. Then 100 chips move locally from the user to
		// the friend, the selection clears, and the list and menu are rebuilt.
		if(string.IsNullOrEmpty(scReq.error) && string.IsNullOrEmpty(scReq.text)) {
			Me.ChipsCount -= 100;
			Controllers.director.ChipsText.Text = Me.ChipsCount.ToString();
			Array.Find(FriendList.data, f => f.uid.ToString() == uidToSendChips).ChipsCount += 100;
			uidToSendChips = string.Empty;
			sendChipsListID = -1;
			
			SendChipsBtn.controlIsEnabled = false;
			
			ChangeScope();
			Controllers.mainMenuController.Init();
		} else {
			Controllers.director.ShowError("Cannot connect to the server", "Connection Error");
		}
	}
	
	public void ShowHide() {
		PLContainer.PositionItems();
		// Moves the panel between ClosedPos and OpenedPos over 1.5 seconds. Opening registers
		// ShowHide as the back action and closing pops it, so opening and closing must stay
		// paired.
		iTween.MoveTo(gameObject, isOpened?ClosedPos:OpenedPos, 1.5f);
		isOpened = !isOpened;
		if(isOpened) {
			Controllers.director.SetBackState(gameObject, "ShowHide");
		} else {
			Controllers.director.PopBackState();
		}
	}
	
	public void SwitchScopeToAll() {
		UPScope = UserPicScope.All;
	}
	
	public void SwitchScopeToFriends() {
		UPScope = UserPicScope.Friends;
	}
	
	public void SwitchSortingToChips() {
		UPSorting = UserPicSorting.Chips;
		// The setter only bumps the counter, so this call re-sorts and rebuilds the list.
		ChangeScope();
	}
	
	public void SwitchSortingToRaiting() {
		UPSorting = UserPicSorting.Raiting;
		ChangeScope();
	}
	
	public void SwitchSortingToScores() {
		UPSorting = UserPicSorting.Score;
		ChangeScope();
	}
	
	public void ScrollOneLeft() {
		// Steps the scroll position by 0.01 and keeps it within 0 to 1; the ScrollAll methods jump
		// straight to either end.
		PLContainer.ScrollPosition = Mathf.Clamp01(PLContainer.ScrollPosition+0.01f);
	}
	
	public void ScrollOneRight() {
		PLContainer.ScrollPosition = Mathf.Clamp01(PLContainer.ScrollPosition-0.01f);
	}
	
	public void ScrollAllLeft() {
		PLContainer.ScrollPosition = 1;
	}
	
	public void ScrollAllRight() {
		PLContainer.ScrollPosition = 0;
	}
	
	public FBFriendList NoAppFriendList;
}

/// <summary>
/// Orders players by chips, most first. Comparing x with 500 and y with 300 gives 300 minus 500,
/// clamped to -1, so x goes first.
/// </summary>
public class FBUChipsComparer : IComparer<FBUser>
{
    public int Compare(FBUser x, FBUser y)
    {
		return Mathf.Clamp(y.ChipsCount - x.ChipsCount, -1,1);
    }
}

/// <summary>
/// Orders players by rating, highest first, using the same clamped difference.
/// </summary>
public class FBURaitingComparer : IComparer<FBUser>
{
    public int Compare(FBUser x, FBUser y)
    {
		return Mathf.Clamp(y.Raiting - x.Raiting, -1,1);
    }
}

/// <summary>
/// Orders players by score, highest first, using the same clamped difference.
/// </summary>
public class FBUScoreComparer : IComparer<FBUser>
{
    public int Compare(FBUser x, FBUser y)
    {
		return Mathf.Clamp(y.Score - x.Score, -1,1);
    }
}
