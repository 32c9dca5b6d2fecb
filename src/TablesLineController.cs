/*
 * Fills a line's slots in order as the lobby adds items. Each slot keeps either a table or null
 * for the create slot, and each owner's picture loads in the background. A tap on a slot opens the
 * create screen, refuses a table whose bet exceeds the player's chips, or asks the server to join.
 * On a join the server answers with the owner's chips and the bet is taken through the director.
 * The match desk is created, the lobby moved away and its updates stopped only when the director
 * reports 0.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A line of four slots in the lobby's table list. The first slot of line 0 creates a table; the others
/// show open tables (owner, picture, bet, blitz), and tapping one joins it.
/// </summary>
public class TablesLineController : MonoBehaviour
{
    public int LineNum;

    public GameObject[] Slots;
    public SpriteText[] Names;
    public SpriteText[] Bets;
    public MeshRenderer[] Pictures;
    public GameObject[] BlitzMarks;

    private List<ServerClasses.MultiplayerTable> tables = new List<ServerClasses.MultiplayerTable>();
    private ServerClasses.MultiplayerTable joining;
    private int ownerChips;

    void Awake()
    {
        foreach (GameObject slot in Slots)
            slot.SetActiveRecursively(false);
    }

    public void AddItem(string oid, int bet, string ona, string opic, bool bli, bool isTable)
    {
        // The slot is the number of items already added, so a line can take no more items than it
        // has Slots.
        int slot = tables.Count;
        // The create slot stores null, which OnSlot reads as create.
        tables.Add(isTable ? new ServerClasses.MultiplayerTable { oid = oid, bet = bet, ona = ona, opic = opic, bli = bli, TLController = this, Pos = slot } : null);
        Slots[slot].SetActiveRecursively(true);
        Names[slot].Text = isTable ? ona : "Create table";
        Bets[slot].Text = isTable ? bet.ToString() : string.Empty;
        BlitzMarks[slot].SetActiveRecursively(bli);
        if (isTable)
            StartCoroutine(LoadPicture(slot, opic));
    }

    IEnumerator LoadPicture(int slot, string url)
    {
        WWW picReq = new WWW(url);
        yield return picReq;
        Texture2D picture = picReq.texture;
        // If the load fails, the slot keeps the picture it had.
        if (string.IsNullOrEmpty(picReq.error) && picture != null)
            Pictures[slot].material.mainTexture = picture;
    }

    public void OnSlot0() { OnSlot(0); }
    public void OnSlot1() { OnSlot(1); }
    public void OnSlot2() { OnSlot(2); }
    public void OnSlot3() { OnSlot(3); }

    void OnSlot(int slot)
    {
        Controllers.soundController.PlaySound((int)Sounds.ON_BUTTON_CLICK);
        if (tables[slot] == null)
            Controllers.multiplayerLobby.CCtableRef.Show();
        else if (tables[slot].bet > Controllers.PLController.Me.ChipsCount)
            Controllers.director.ShowError("You do not have enough chips for this bet.", "Error");
        else
            StartCoroutine(Join(tables[slot]));
    }

    IEnumerator Join(ServerClasses.MultiplayerTable table)
    {
        ServerClasses.FBUser me = Controllers.PLController.Me;
        WWW joinReq = new WWW(Controllers.ServerAddress + "farkle.php?m=82&oid=" + table.oid + "&uid=" + me.uid + "&c=" + me.ChipsCount + "&pic=" + me.pic);
        yield return joinReq;
        if (!string.IsNullOrEmpty(joinReq.error))
        {
            Controllers.director.ShowError("Cannot connect to the server", "Connection Error");
        }
        else if (string.IsNullOrEmpty(joinReq.text))
        {
            Controllers.director.ShowError("This table is no longer open", "Error");
            Controllers.multiplayerLobby.InvokeUpdate();
        }
        else
        {
            // The table and the owner's chips are kept for OnChipsUpdate, which the director calls
            // back after taking the bet.
            joining = table;
            ownerChips = Convert.ToInt32(joinReq.text);
            Controllers.director.UpdateChips(-table.bet, OnChipsUpdate);
        }
    }

    public void OnChipsUpdate(int result)
    {
        // Any nonzero result from the chips update stops the join here.
        if (result != 0)
            return;
        GameObject desk = (GameObject)Instantiate(Controllers.director.MultiDesk);
        Controllers.multiplayerLobby.transform.position = new Vector3(-1000, 500, 0);
        Controllers.multiplayerLobby.IsUpdateEnabled = false;

        MultiDeskController mdc = desk.GetComponent<MultiDeskController>();
        // Blitz tables play to the blitz score to win, and all others play to the full-game score.
        mdc.StartMultiplayerGame(joining.oid, joining.opic, ownerChips, false, joining.bli ? MultiplayerLobbyController.BlitzGameScoresToWin : MultiplayerLobbyController.FullGameScoresToWin, joining.bet);
    }
}
