/*
 * Fills one row of five avatar slots from a range of friend-list indexes and hides the slots past
 * that range. When the row is re-enabled, the unassigned slots are hidden again.
 */
using UnityEngine;
using System.Collections.Generic;

public class FriendPicsLineController : MonoBehaviour
{
    public List<UserPicController> UserPics = new List<UserPicController>();

    public InviteFriendsController IFC;

    bool isReady;

    public void AddItems(int firstIndex, int lastIndex)
    {
        for (int i = 0; i < 5; i++)
        {
            int currentIndex = firstIndex + i;
            // For example, AddItems(10, 12) gives indexes 10–12 to slots 0–2 and deactivates slots
            // 3 and 4. UserPics must hold at least five entries.
            if (currentIndex <= lastIndex)
            {
                UserPics[i].ListID = currentIndex;
                UserPics[i].RetrieveAvatar();
                UserPics[i].FPLC = this;
            }
            else
            {
                UserPics[i].gameObject.SetActiveRecursively(false);
            }
        }
        isReady = true;
    }

    void OnEnable()
    {
        // Skipped until AddItems has run. After that, slots whose ListID is -1 are deactivated
        // again.
        if (isReady)
        {
            for (int i = 0; i < 5; i++)
            {
                if (UserPics[i].ListID == -1)
                {
                    UserPics[i].gameObject.SetActiveRecursively(false);
                }
            }
        }
    }
}
