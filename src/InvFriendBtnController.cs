using UnityEngine;

public class InvFriendBtnController : MonoBehaviour
{
    public GameObject InviteWindow;

    InviteFriendsController ifc;

    public void InviteFriends()
    {
        // One window at a time: a call while this button's window is open does nothing.
        if (ifc != null)
            return;
        ifc = ((GameObject)Instantiate(InviteWindow)).GetComponent<InviteFriendsController>();
        // Init runs 0.7 seconds later rather than in the same frame.
        Invoke("DoInit", 0.7f);
    }

    void DoInit()
    {
        ifc.Init();
    }
}
