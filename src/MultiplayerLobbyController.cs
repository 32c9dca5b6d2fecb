/*
 * Multiplayer lobby: for the selected table type it fetches open tables from the server and lays
 * them out in rows of list items. Once the player's own table exists, it polls every three seconds
 * for a signed rival-join message. When a rival arrives it deducts the bet through
 * Director.UpdateChips and, on confirmation, spawns the multiplayer desk. VIP table types are
 * gated by the player's subscription flags and show purchase panels instead of tables.
 */
using UnityEngine;
using System.Collections;
using LitJson;

public class MultiplayerLobbyController : MonoBehaviour
{
    public UIScrollList TablesList;

    public GameObject VIPSilverAccess;
    public GameObject VIPSilverBuyChipsBtn;
    public GameObject VIPSilverBecomeVIPByChipsBtn;
    public SpriteText VIPSilverChipsNeededText;

    public GameObject VIPGPAccess;
    public UIButton VIPGPAccessBuyGoldBtn;

    /// <summary>
    /// Target score handed to the desk: blitz tables use the lower value, all others the full one.
    /// </summary>
    public static int FullGameScoresToWin = 10000;
    public static int BlitzGameScoresToWin = 5000;

    public GameObject TablesLine;

    /// <summary>
    /// Set once the player's own table shows up in the list; while true, enabling updates also
    /// restarts rival polling.
    /// </summary>
    public bool TableIsCreated = false;

    public int Bet;

    public bool Blitz;

    public CCTableController CCtableRef;

    /// <summary>
    /// -1 from SwitchToFree, 0 from SwitchTo50, 1 silver, 2 gold, 4 platinum; sent as t in the list
    /// request.
    /// </summary>
    public int TableType = 0;

    public string RivalID;
    public string RivalPicUrl;
    public int RivalChips;

    private bool isEnabled;
    /// <summary>
    /// Every assignment, even of the same value, stops all coroutines on this component, including
    /// rival polling. When enabled, it then starts one list fetch and, if the own table exists,
    /// rival polling again.
    /// </summary>
    public bool IsUpdateEnabled
    {
        set
        {
            isEnabled = value;
            StopAllCoroutines();
            if (isEnabled)
            {
                StartCoroutine(UpdateTableList()); //first update should be immidately
            }
            if (isEnabled && TableIsCreated)
                StartCoroutine(WaitForRivalConnect());

            Debug.Log((isEnabled) ? "Lobby update Started!" : "Lobby update Canceled!");
        }
        get { return isEnabled; }
    }

    public void Start()
    {
        Controllers.multiplayerLobby = this;
    }

    /// <summary>
    /// The default 0 opens the SwitchTo50 room; it arms Escape to Hide and hides the players list.
    /// </summary>
    public void Init(int tableType = 0)
    {
        TableType = tableType;
        Controllers.director.SetBackState(gameObject, "Hide");
        SwitchTable();
        Controllers.PLController.Visible = false;
    }

    /// <summary>
    /// Re-setting the property triggers one fresh list fetch.
    /// </summary>
    public void InvokeUpdate()
    {
        IsUpdateEnabled = true;
    }

    private IEnumerator UpdateTableList()
    {
        WWW tabReq = new WWW(Controllers.ServerAddress + "farkle.php?m=7&t=" + TableType);
        yield return tabReq;

        if (string.IsNullOrEmpty(tabReq.error))
        {
            // A reply must contain the Data wrapper before JSON parsing is tried; anything else is
            // reported as a failed update.
            if (tabReq.text.Contains("{\"Data\":"))
            {
                ServerClasses.MultiplayerTablesData mtd = JsonMapper.ToObject<ServerClasses.MultiplayerTablesData>(tabReq.text);
                if (mtd.Data != null)
                {
                    System.Collections.Generic.List<ServerClasses.MultiplayerTable> newData = new System.Collections.Generic.List<ServerClasses.MultiplayerTable>();
                    foreach (ServerClasses.MultiplayerTable mt in mtd.Data)
                    {
                        // The player's own table is left out of the list; finding it the first
                        // time marks the table created and starts rival polling once.
                        if (mt.oid != Controllers.PLController.Me.uid.ToString())
                        {
                            newData.Add(mt);
                        }
                        else if (!TableIsCreated)
                        {
                            TableIsCreated = true;
                            StartCoroutine(WaitForRivalConnect());
                        }
                    }
                    Debug.Log(tabReq.text);
                    TablesList.ClearList(true);
                    
                    // The first row holds a blank slot plus three tables and later rows hold four,
                    // so rows are counted for newData.Count + 1 slots. For example, 6 tables give
                    // 7 slots: 1 full row with 3 left over, so 2 rows. With no tables, a single
                    // row holds only the blank slot.
                    int restTables = (newData.Count + 1) % 4;
                    int linesCount = (newData.Count + 1) / 4 + ((restTables > 0) ? 1 : 0);


                    int curItem = 0;
                    int itemsCount = newData.Count;
                    for (int i = 0; i < linesCount; i++)
                    {
                        TablesLineController tlc = ((GameObject)Instantiate(TablesLine)).GetComponent<TablesLineController>();
                        tlc.LineNum = i;
                        int itemsInLine;
                        if (i == 0)
                        {
                            tlc.AddItem(string.Empty, 0,string.Empty, string.Empty, false, false);
                            itemsInLine = 3;
                        }
                        else
                        {
                            itemsInLine = 4;
                        }

                        // curItem carries over between rows, so each table is placed once and the
                        // last row stops early when tables run out.
                        for (int t = 0; t < itemsInLine && curItem < itemsCount; t++)
                        {
                            ServerClasses.MultiplayerTable mt = newData[curItem];

                            tlc.AddItem(mt.oid, mt.bet, mt.ona, mt.opic, mt.bli, true);
                            curItem++;
                        }

                        TablesList.AddItem(tlc.gameObject);
                    }
                }
                else
                {
                    Controllers.director.ShowError("Lobby update failed", "Error");
                }
            }
            else
            {
                Controllers.director.ShowError("Lobby update failed", "Error");
            }
        }
        else 
        {
            Controllers.director.ShowError("Cannot connect to the server", "Connection Error");
        }
    }

    private void SwitchTable()
    {
        // Turning updates off first stops the old room's list fetch and any rival polling before
        // the state changes.
        IsUpdateEnabled = false; //cancel updating switch to other table
        TablesList.ClearList(true);

        // A table the player had opened in the previous room is cancelled on switching.
        if (CCtableRef != null && TableIsCreated)
        {
            CCtableRef.CancelCreation();
            Debug.Log("Table creation in Room " + Controllers.multiplayerLobby.TableType + "will be canceled due to switching room...");
        }
        TableIsCreated = false;

        // Types 0 and -1 need no subscription. Type 1 requires the silver flag, 2 gold or
        // platinum, and 4 platinum. Without it, the matching access panel is shown and no list is
        // fetched.
        switch (TableType)
        {
            case (0):
            case (-1):
                VIPSilverAccess.SetActiveRecursively(false);
                VIPGPAccess.SetActiveRecursively(false);
                IsUpdateEnabled = true;
                break;
            case (1):
                if ((Controllers.PLController.Me.Subscribe & ServerClasses.SubscribeType.Silver) != ServerClasses.SubscribeType.Silver)
                {
                    IsUpdateEnabled = false; //cancel updating switch to other table
                    VIPSilverAccess.SetActiveRecursively(true);
                    VIPGPAccess.SetActiveRecursively(false);

                    // Silver can be paid for with 10000 chips. For example, 7500 chips shows 2500
                    // needed and the buy-chips button; 12000 chips clamps to 0 and shows the
                    // pay-with-chips button.
                    bool becomeByChipsAvailable = Controllers.PLController.Me.ChipsCount >= 10000;
                    VIPSilverBuyChipsBtn.active = !becomeByChipsAvailable;
                    VIPSilverBecomeVIPByChipsBtn.active = becomeByChipsAvailable;

                    VIPSilverChipsNeededText.Text = Mathf.Clamp(10000 - Controllers.PLController.Me.ChipsCount, 0, 10000 + 1).ToString();
                }
                else
                {
                    VIPSilverAccess.SetActiveRecursively(false);
                    VIPGPAccess.SetActiveRecursively(false);
                    if (!IsUpdateEnabled)
                        IsUpdateEnabled = true;
                }
                break;
            case (2):
                if ((Controllers.PLController.Me.Subscribe & ServerClasses.SubscribeType.Gold) == ServerClasses.SubscribeType.Gold ||
                    (Controllers.PLController.Me.Subscribe & ServerClasses.SubscribeType.Platinum) == ServerClasses.SubscribeType.Platinum)
                {
                    VIPSilverAccess.SetActiveRecursively(false);
                    VIPGPAccess.SetActiveRecursively(false);
                    if (!IsUpdateEnabled)
                        IsUpdateEnabled = true;
                }
                else
                {
                    VIPSilverAccess.SetActiveRecursively(false);
                    VIPGPAccess.SetActiveRecursively(true);
                    VIPGPAccessBuyGoldBtn.controlIsEnabled = true;
                }
                break;
            case (4):
                if ((Controllers.PLController.Me.Subscribe & ServerClasses.SubscribeType.Platinum) != ServerClasses.SubscribeType.Platinum)
                {
                    VIPSilverAccess.SetActiveRecursively(false);
                    VIPGPAccess.SetActiveRecursively(true);

                    // Gold holders see the platinum panel with its gold purchase button disabled.
                    if ((Controllers.PLController.Me.Subscribe & ServerClasses.SubscribeType.Gold) == ServerClasses.SubscribeType.Gold)
                        VIPGPAccessBuyGoldBtn.controlIsEnabled = false;
                }
                else
                {
                    VIPSilverAccess.SetActiveRecursively(false);
                    VIPGPAccess.SetActiveRecursively(false);
                    if (!IsUpdateEnabled)
                        IsUpdateEnabled = true;
                }
                break;
        }
    }

    public void StartWaitingForRival()
    {
        StartCoroutine(WaitForRivalConnect());
    }

    /// <summary>
    /// Runs until the coroutines are stopped through IsUpdateEnabled. A reply is accepted only as
    /// four comma-separated fields (id, chips, picture URL, signature), where the signature is
    /// MakeSignature over id, picture, chips and a salt. Each accepted reply deducts the bet with
    /// OnChipsUpdate as its callback.
    /// </summary>
    private IEnumerator WaitForRivalConnect()
    {
        while (true)
        {
            WWW cheReq = new WWW(Controllers.ServerAddress + "farkle.php?m=83&oid=" + Controllers.PLController.Me.uid.ToString());
            yield return cheReq;
            Debug.Log(cheReq.text);
            if (string.IsNullOrEmpty(cheReq.error) && !string.IsNullOrEmpty(cheReq.text))
            {
                string[] s = cheReq.text.Split(',');
                if (s.Length == 4 && Director.MakeSignature(s[0] + s[2] + s[1] + "YOUR_LOBBY_SALT") == s[3])
                {
                    RivalID = s[0];
                    RivalChips = System.Convert.ToInt32(s[1]);
                    RivalPicUrl = s[2];
                    Controllers.director.UpdateChips(-Bet, OnChipsUpdate);
                }
            }
            yield return new WaitForSeconds(3);
        }
    }

    /// <summary>
    /// Codes come from Director.UpdatePlayerData: 0 confirmed, 1 unexpected reply, 2 network error.
    /// Only 0 starts a game: it spawns the desk, moves the lobby off-screen, cancels the open
    /// table, stops polling and passes the blitz or full target score and the bet. Both failure
    /// codes only cancel the table.
    /// </summary>
    public void OnChipsUpdate(int result)
    {
        switch (result)
        {
            case (0):
                GameObject desk = (GameObject)Instantiate(Controllers.director.MultiDesk);
                transform.position = new Vector3(-1000, 500, 0);
                CCtableRef.CancelCreation();
                IsUpdateEnabled = false;

                MultiDeskController mdc = desk.GetComponent<MultiDeskController>();
                mdc.StartMultiplayerGame(RivalID, RivalPicUrl, RivalChips, true, ((Blitz) ? BlitzGameScoresToWin : FullGameScoresToWin), Bet);
                break;
            case (1):
                CCtableRef.CancelCreation();
                break;
            case (2):
                CCtableRef.CancelCreation();
                break;
        }
    }

    /// <summary>
    /// Cancels the own table when a table controller is referenced, otherwise just clears the flag.
    /// It then stops polling, moves the lobby off-screen and reinitialises the main menu.
    /// </summary>
    public void Hide()
    {
        Controllers.director.PopBackState();
        if (CCtableRef != null)
        {
            CCtableRef.CancelCreation();
        }
        else
        {
            TableIsCreated = false;
        }
        IsUpdateEnabled = false;

        transform.position = new Vector3(-500, -500, 0);
        Controllers.mainMenuController.transform.position = Vector3.zero;
        Controllers.mainMenuController.Init();
    }
    public void SwitchToFree()
    {
        TableType = -1;
        SwitchTable();
    }
    public void SwitchTo50()
    {
        TableType = 0;
        SwitchTable();
    }
    public void SwitchToVipSilver()
    {
        TableType = 1;
        SwitchTable();
    }
    public void SwitchToVipGolden()
    {
        TableType = 2;
        SwitchTable();
    }
    public void SwitchToVipPlatinum()
    {
        TableType = 4;
        SwitchTable();
    }
    /// <summary>
    /// BuyGold, BuyPlatinum and BuySilver each start a store purchase of the matching tier's
    /// product id with the same false flag.
    /// </summary>
    public void BuyGold()
    {
        Controllers.skuniversalController.BuyItem("com.branolin.mafiaFarkle.vipgold", false);
    }
    public void BuyPlatinum()
    {
        Controllers.skuniversalController.BuyItem("com.branolin.mafiaFarkle.vipplatinum", false);
    }
    public void BuySilver()
    {
        Controllers.skuniversalController.BuyItem("com.branolin.mafiaFarkle.vipsilver", false);
    }

    /// <summary>
    /// Pays for silver with 10000 chips through UpdateChips without a callback, then calls
    /// PurchaseOK with the silver product id directly instead of going through BuyItem.
    /// </summary>
    public void BuySilverChips()
    {
        Controllers.director.UpdateChips(-10000);
        Controllers.skuniversalController.PurchaseOK("com.branolin.mafiaFarkle.vipsilver");
    }
}
