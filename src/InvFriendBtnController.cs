using UnityEngine;

public class InvFriendBtnController : MonoBehaviour
{
    public GameObject InviteWindow;

    InviteFriendsController ifc;

    public void InviteFriends()
    {
        // Every call creates a new window and replaces ifc.
        ifc = ((GameObject)Instantiate(InviteWindow)).GetComponent<InviteFriendsController>();
        // Init runs 0.7 seconds later rather than in the same frame.
        Invoke("DoInit", 0.7f);
    }

    void DoInit()
    {
        ifc.Init();
    }
}
