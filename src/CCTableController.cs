/*
 * Lets the player set a bet and choose blitz or a full game, then asks the server to create that
 * table. On success it hands the bet and blitz to the lobby, which waits for a rival behind a
 * waiting screen. Show registers Hide as the director's back action and Hide pops it, so the two
 * must pair. CancelCreation asks the server to drop the table only once it has been created.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Creates the player's table in the current room: the bet (at most the player's chips, none in the
/// free room) and blitz; then the lobby waits for a rival.
/// </summary>
public class CCTableController : MonoBehaviour
{
    public SpriteText BetText;
    public SpriteText BlitzText;
    public int Bet = 50;
    public bool Blitz;

    public void Show()
    {
        transform.position = new Vector3(0, 0, -5);
        Controllers.director.SetBackState(gameObject, "Hide");
        SetBet(Bet);
    }

    public void Hide()
    {
        Controllers.director.PopBackState();
        transform.position = new Vector3(0, -400, 0);
    }

    void SetBet(int bet)
    {
        // In the free room (TableType -1) the bet is forced to 0. Otherwise it is kept between 10
        // and the player's chips, but the top is never under 10: with 35 chips a bet of 50 becomes
        // 35, and with 5 chips it becomes 10, which Create then refuses.
        Bet = Controllers.multiplayerLobby.TableType == -1 ? 0 : Mathf.Clamp(bet, 10, Mathf.Max(10, Controllers.PLController.Me.ChipsCount));
        BetText.Text = Bet.ToString();
        BlitzText.Text = Blitz ? "Blitz" : "Full game";
    }

    public void BetUp() { SetBet(Bet + 10); }
    public void BetDown() { SetBet(Bet - 10); }

    public void SwitchBlitz()
    {
        Blitz = !Blitz;
        SetBet(Bet);
    }

    public void Create()
    {
        if (Bet > Controllers.PLController.Me.ChipsCount)
            Controllers.director.ShowError("You do not have enough chips for this bet.", "Error");
        else
            StartCoroutine(CreateRequest());
    }

    IEnumerator CreateRequest()
    {
        ServerClasses.FBUser me = Controllers.PLController.Me;
        MultiplayerLobbyController lobby = Controllers.multiplayerLobby;
        WWW createReq = new WWW(Controllers.ServerAddress + "farkle.php?m=8&oid=" + me.uid + "&bet=" + Bet + "&t=" + lobby.TableType +
            "&bli=" + (Blitz ? 1 : 0) + "&ona=" + me.first_name + "&opic=" + me.pic);
        yield return createReq;
        if (!string.IsNullOrEmpty(createReq.error))
        {
            Controllers.director.ShowError("Cannot connect to the server", "Connection Error");
            yield break;
        }
        // The screen is hidden and the lobby told to wait only after the server answers without
        // error; on an error the screen stays open.
        Hide();
        lobby.Bet = Bet;
        lobby.Blitz = Blitz;
        lobby.TableIsCreated = true;
        lobby.StartWaitingForRival();
        Controllers.director.ShowWaitingScreen(false);
    }

    public void CancelCreation()
    {
        MultiplayerLobbyController lobby = Controllers.multiplayerLobby;
        if (lobby.TableIsCreated)
        {
            // The reply to the drop request is not waited for.
            new WWW(Controllers.ServerAddress + "farkle.php?m=81&oid=" + Controllers.PLController.Me.uid);
            Controllers.director.HideWaitingScreen(false);
        }
        lobby.TableIsCreated = false;
    }

    /// <summary>
    /// The cancel button of the waiting window: the table goes and the lobby stops waiting.
    /// </summary>
    public void CancelWaiting()
    {
        CancelCreation();
        Controllers.multiplayerLobby.InvokeUpdate();
    }
}
