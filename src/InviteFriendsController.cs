/*
 * Runs the invite window. Init sets a back state and loads the player's friends who are not app
 * users. The list is cached on the shared player controller, so a later window reuses it instead
 * of sending the request again. The friends are laid out in rows of five. SendRequest publishes a
 * link to each chosen friend in turn, then closes the window the same way Cancel does.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class InviteFriendsController : MonoBehaviour
{
    public GameObject FriendsLine;
    public UIScrollList FriendsHolder;
    public UIButton SendRequestBtn;

    /// <summary>
    /// Holds indexes into the cached friend data, not uids. SendDelayedRequests turns them into
    /// uids.
    /// </summary>
    public List<int> PlayersToInvite = new List<int>(10);

	// Use this for initialization
	void Start ()
	{
	}

    public void Init()
    {
        Controllers.director.SetBackState(gameObject, "Cancel");

        StartCoroutine(GetNoAppUserFriends());
    }

    IEnumerator GetNoAppUserFriends()
    {
        bool isOk = true;

        // Requests the list only when there is no cache or the cache has no data array.
        if (Controllers.PLController.NoAppFriendList == null || Controllers.PLController.NoAppFriendList.data == null)
        {
            string url = "https://graph.facebook.com/fql?q=" +
                         "SELECT+uid,first_name,pic+FROM+user+" +
                         "WHERE+(uid+IN+(SELECT+uid2+FROM+friend+WHERE+uid1+=+me())" +
                         "+AND+is_app_user=0)" +
                         "&access_token=" + FB_Controller.Access_Token;

            WWW frReq = new WWW(url);
            yield return frReq;

            if (string.IsNullOrEmpty(frReq.error))
            {
                Controllers.PLController.NoAppFriendList = LitJson.JsonMapper.ToObject<ServerClasses.FBFriendList>(frReq.text);
                // A reply that parses but has no data array counts as a failure.
                if (Controllers.PLController.NoAppFriendList.data == null)
                {
                    Controllers.director.ShowError("Error recieving friends", "Facebook Error");
                    isOk = false;
                }
            }
            else
            {
                Controllers.director.ShowError("Error recieving friends", "Facebook Error");
                isOk = false;
            }
        }

        // A failed load shows the error and builds no rows.
        if (isOk && Controllers.PLController.NoAppFriendList.data != null)
        {
            // For example, 12 friends give loopCnt 2 and restFriends 2. That makes rows for
            // indexes 0–4 and 5–9, plus a third row for 10–11.
            int loopCnt = Controllers.PLController.NoAppFriendList.data.Length / 5;
            int restFriends = Controllers.PLController.NoAppFriendList.data.Length % 5;

            Debug.Log(loopCnt + ":" + restFriends);

            for (int i = 0; i < loopCnt; i++)
            {
                FriendPicsLineController FPLC = FriendsHolder.CreateItem(FriendsLine).gameObject.GetComponent<FriendPicsLineController>();
                FPLC.AddItems(i * 5, i * 5 + 4);
                FPLC.IFC = this;
            }
            if (restFriends > 0)
            {
                FriendPicsLineController FPLC = FriendsHolder.CreateItem(FriendsLine).gameObject.GetComponent<FriendPicsLineController>();
                FPLC.AddItems(loopCnt * 5, loopCnt * 5 + restFriends - 1);
                FPLC.IFC = this;
            }
        }
    }

    public void SendRequest()
    {
        // Disabling the button stops a second tap from starting a second send loop.
        SendRequestBtn.controlIsEnabled = false;

        StartCoroutine(SendDelayedRequests());
    }

    IEnumerator SendDelayedRequests()
    {
        // Each publish coroutine is awaited and followed by a half-second pause, so the invites go
        // out one at a time.
        for (int i = 0; i < PlayersToInvite.Count; i++)
        {
            Coroutine cc = StartCoroutine(FB_Controller.PublishLink("I play Mafia Farkle from my Android phone! Come and join to me on Mafia Farkle!", Controllers.AndroidAddress, Controllers.PLController.NoAppFriendList.data[PlayersToInvite[i]].uid));
            yield return cc;
            yield return new WaitForSeconds(0.5f);
        }
        // Pops the back state that Init set before the window is destroyed.
        Controllers.director.PopBackState();
        Destroy(gameObject);
    }

    public void Cancel()
    {
        Controllers.director.PopBackState();
        Destroy(gameObject);
    }
}
