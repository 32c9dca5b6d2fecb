/*
 * Shows one slot of the players list: an avatar scaled to fit, the first name and the value for
 * the current sorting, or an invite button instead. Its data come from the players list
 * controller, indexed by ListID in the friends list, the all-players list or, in SimpleMode, the
 * no-app friends list. RetrieveAvatar downloads a missing picture or redraws when the controller's
 * CorrectionNum has changed. If the object is inactive, the download waits for OnEnable.
 */
using System.Collections;

using UnityEngine;
using ServerClasses;

public enum UserPicScope
{
	Friends,
	All
}

public enum UserPicSorting
{
	Chips,
	Raiting,
	Score
}

public class UserPicController : MonoBehaviour
{
	public GameObject InviteBtn;
	public MeshRenderer AvatarMR;
	public SpriteText NameLabel;
	public SpriteText ScoreLabel;
	
	public Vector2 MaxAvatarSize;
	
	public bool SimpleMode;
	
	public FriendPicsLineController FPLC;
	
	/// <summary>
	/// Index into the current list; it is -1 until ChangeScope assigns one, and OnClick ignores -1.
	/// </summary>
	public int ListID=-1;
	/// <summary>
	/// Holds the last CorrectionNum this slot drew with; -1 forces the first redraw.
	/// </summary>
	private int currCN = -1;
	/// <summary>
	/// False while a download is waiting for the object to become active.
	/// </summary>
	private bool isReady = true;
	
	void OnEnable() {
		if(!isReady) {
			RetrieveAvatar();
		}
	}
	
	public void RetrieveAvatar()
	{
		if(!isCurModeInv) {
			// If the selected player has no avatar, the picture is downloaded. Otherwise the slot
			// redraws only when the counter has changed, and SimpleMode slots always redraw.
			if((SimpleMode?Controllers.PLController.NoAppFriendList.data[ListID].Avatar == null:(Controllers.PLController.UPScope == UserPicScope.Friends?Controllers.PLController.FriendList.data[ListID].Avatar == null:Controllers.PLController.AllList.data[ListID].Avatar == null))) {
				if(gameObject.active) {
					isReady = true;
					StartCoroutine(GetAvatar());
				} else {
					isReady = false;
				}
			} else {
				if(currCN != Controllers.PLController.CorrectionNum || SimpleMode) {
					isReady = true;
					currCN = Controllers.PLController.CorrectionNum;
					UpdateUserPic();
				}
			}
		}
	}
	
	IEnumerator GetAvatar() {
		// The list is chosen once, before the request, so the picture goes into that list even if
		// the scope changes during the download. On failure the slot is still drawn with the data
		// it has.
		FBFriendList curList = SimpleMode?Controllers.PLController.NoAppFriendList:(Controllers.PLController.UPScope==UserPicScope.Friends?Controllers.PLController.FriendList:Controllers.PLController.AllList);
		
		Debug.Log("ListID: " + ListID + " Pic: " + curList.data[ListID].pic);
		if(curList.data[ListID].pic != null) {
			WWW avaReq = new WWW(curList.data[ListID].pic);
			yield return avaReq;
			
			Texture2D avatar = avaReq.texture;
			if(string.IsNullOrEmpty(avaReq.error) && avatar != null) {
				curList.data[ListID].Avatar = avatar;
			}
		}

		UpdateUserPic();
	}
	
	public void UpdateUserPic()
	{
		FBUser currFriend;
		
		if(!SimpleMode) { 
			currFriend = (Controllers.PLController.UPScope==UserPicScope.Friends?Controllers.PLController.FriendList.data[ListID]:Controllers.PLController.AllList.data[ListID]);
		} else {
			currFriend = Controllers.PLController.NoAppFriendList.data[ListID];
		}
		
		if(currFriend.Avatar != null) {
			AvatarMR.material.mainTexture = currFriend.Avatar;
			// Pixels are divided by 10 and fitted within MaxAvatarSize, keeping the aspect ratio:
			// a 500x250 picture gives 50x25, and with a 40x40 limit it becomes 40x20.
			Vector2 newSize = new Vector2(currFriend.Avatar.width, currFriend.Avatar.height)/10;
			
			Debug.Log(ListID + ": " + newSize + ": " + currFriend.pic);
		
			if(newSize.x > MaxAvatarSize.x) {
				newSize.y *= MaxAvatarSize.x / newSize.x;
				newSize.x = MaxAvatarSize.x;
			}
			if(newSize.y > MaxAvatarSize.y) {
				newSize.x *= MaxAvatarSize.y / newSize.y;
				newSize.y = MaxAvatarSize.y;
			}
			AvatarMR.gameObject.transform.localScale = new Vector3(newSize.x, newSize.y, 1);
		}
		
		if(!SimpleMode) { 
			if(currFriend.first_name != null) {
				NameLabel.Text = currFriend.first_name;
				switch(Controllers.PLController.UPSorting) {
				case UserPicSorting.Chips:
					// The user's own entry shows Me's values, which change locally after sending
					// chips, instead of the list copy.
					ScoreLabel.Text = (currFriend.uid == Controllers.PLController.Me.uid?Controllers.PLController.Me.ChipsCount.ToString():currFriend.ChipsCount.ToString());
					break;
				case UserPicSorting.Raiting:
					ScoreLabel.Text = (currFriend.uid == Controllers.PLController.Me.uid?Controllers.PLController.Me.Raiting.ToString():currFriend.Raiting.ToString());
					break;
				case UserPicSorting.Score:
					ScoreLabel.Text = (currFriend.uid == Controllers.PLController.Me.uid?Controllers.PLController.Me.Score.ToString():currFriend.Score.ToString());
					break;
				}
			}
		}
	}
	
	bool isCurModeInv = false;
	
	/// <summary>
	/// Invite mode turns on the invite button, hides the avatar and labels and deactivates this
	/// object. isCurModeInv then makes RetrieveAvatar do nothing.
	/// </summary>
	public void SwitchMode(bool toInviteMode) {
		if(toInviteMode) {
			InviteBtn.active = true;
			AvatarMR.gameObject.active = false;
			NameLabel.gameObject.active = false;
			ScoreLabel.gameObject.active = false;
			gameObject.active = false;
			isCurModeInv = true;
		} else {
			InviteBtn.active = false;
			AvatarMR.gameObject.active = true;
			NameLabel.gameObject.active = true;
			ScoreLabel.gameObject.active = true;
			gameObject.active = true;
			isCurModeInv = false;
		}
	}
	
	public void OnChangeState() {
		// Toggles ListID in the invite set: it is removed if present and added otherwise.
		if(!FPLC.IFC.PlayersToInvite.Remove(ListID)) {
			FPLC.IFC.PlayersToInvite.Add(ListID);
		}
	}
	
	public void OnClick() {
		// Sending is offered only for another player in the friends scope, and only when the user
		// holds at least the 100 chips one transfer takes.
		if(Controllers.PLController.UPScope == UserPicScope.Friends 
			&& Controllers.PLController.Me.ChipsCount >= 100
			&& ListID != -1
			&& Controllers.PLController.FriendList.data[ListID].uid != Controllers.PLController.Me.uid) {
			
			Controllers.PLController.ActivateSendChipsBut(ListID);
		}
	}
}
