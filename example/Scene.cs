// The start's scene: every object the scripts' public fields name, built in code and wired as the
// Unity scene would be, with blank placeholder art. Shown screens sit at the origin; hidden ones are
// moved away, as the scripts do.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Builds every screen, window and prefab as GameObjects, fills the scripts' public fields with
/// them and passes the root list to Host.Load. Small helpers make each part: a plain object, a
/// text, a button with a collider and a target method, a picture, or a backdrop collider. Children
/// are placed relative to their parents, with z offsets that stack buttons in front of texts,
/// pictures and backdrops, as seen from the camera at z = -30. Windows sit at the origin, each at
/// its own depth. Screens that start hidden are parked far beyond Display.InView's bounds (|x| &gt;
/// 50 or |y| &gt; 40), so look skips them until the scripts move them.
/// </summary>
public static class Scene
{
    /// <summary>Applies the settings and loads the scene; the first frame runs Start.</summary>
    public static void Start(string server, string facebook, string user, string prefs)
    {
        // These are set before any root is loaded, so the scripts' Start, which runs in the first
        // frame, already sees them.
        Controllers.ServerAddress = server;
        // Both hosts map to the same address, and Program passes the game server as that address
        // unless told otherwise.
        WWW.HostMap["graph.facebook.com"] = facebook;
        WWW.HostMap["www.facebook.com"] = facebook;
        FacebookAndroid.User = user;
        PlayerPrefs.FilePath = prefs;
        foreach (GameObject root in Build(server)) Host.Load(root);
    }

    /// <summary>
    /// The parent is attached before localPosition is set, so x, y and z are relative to the
    /// parent. A null parent makes them world coordinates.
    /// </summary>
    static GameObject Obj(string name, GameObject parent, float x, float y, float z = 0)
    {
        GameObject go = new GameObject(name);
        if (parent != null) go.transform.parent = parent.transform;
        go.transform.localPosition = new Vector3(x, y, z);
        return go;
    }

    /// <summary>
    /// At z -0.2, a text lies in front of its parent's pictures (-0.1) and behind its buttons
    /// (-0.5).
    /// </summary>
    static SpriteText Text(string name, GameObject parent, float x, float y, string text = "")
    {
        SpriteText t = Obj(name, parent, x, y, -0.2f).AddComponent<SpriteText>();
        t.Text = text;
        return t;
    }

    /// <summary>
    /// The collider is centred on the button and is width by height, 8 by 3 by default. A tap is
    /// routed by the method name to target.
    /// </summary>
    static UIButton Button(string name, GameObject parent, float x, float y, MonoBehaviour target, string method, float width = 8, float height = 3)
    {
        GameObject go = Obj(name, parent, x, y, -0.5f);
        go.AddComponent<Collider>().size = new Vector3(width, height, 1);
        UIButton b = go.AddComponent<UIButton>();
        b.scriptWithMethodToInvoke = target;
        b.methodToInvoke = method;
        return b;
    }

    /// <summary>A collider behind the window's own buttons that covers the screen behind it, up to y = top.</summary>
    static void Backdrop(GameObject window, float top = 40)
    {
        Obj("Backdrop", window, 0, (top - 40) / 2, 0.05f).AddComponent<Collider>().size = new Vector3(100, top + 40, 1);
    }

    static MeshRenderer Picture(string name, GameObject parent, float x, float y)
    {
        return Obj(name, parent, x, y, -0.1f).AddComponent<MeshRenderer>();
    }

    /// <summary>
    /// A 50 by 50 texture, which Display reports as "picture 50x50".
    /// </summary>
    static Texture2D Blank(string name) { return new Texture2D(50, 50) { name = name }; }

    /// <summary>
    /// The name, score, wins, loses and rating texts are built only for the match-end window. Both
    /// desks pass false and get only an avatar and a chips text.
    /// </summary>
    static PlayerController Player(string name, GameObject parent, float x, float y, bool match)
    {
        GameObject go = Obj(name, parent, x, y);
        PlayerController p = go.AddComponent<PlayerController>();
        p.PlayerRenderer = Picture("Avatar", go, 0, 0);
        p.MaxAvatarSize = new Vector2(5, 5);
        p.Chips = Text("Chips", go, 0, -3.5f);
        if (match)
        {
            p.Name = Text("Name", go, 0, 3.5f);
            p.Score = Text("Score", go, 0, -6);
            p.Wins = Text("Wins", go, 0, -8.5f);
            p.Lose = Text("Lose", go, 0, -11);
            p.Rating = Text("Rating", go, 0, -13.5f);
        }
        return p;
    }

    /// <summary>
    /// Each message window gets a full-screen backdrop and a close button wired to the controller's
    /// Close method. Its z value decides which window is in front when several are shown.
    /// </summary>
    static MessageController Message(string name, float z, string caption, string message, string closeName)
    {
        GameObject go = Obj(name, null, 0, 0, z);
        MessageController m = go.AddComponent<MessageController>();
        Backdrop(go);
        m.CaptionText = Text("Caption", go, 0, 6, caption);
        m.MessageText = Text("Message", go, 0, 2, message);
        Button(closeName, go, 0, -6, m, "Close");
        return m;
    }

    static ScoreController ScoreTable(string name, GameObject desk, float x, float comboX, GameObject linePrefab)
    {
        GameObject go = Obj(name, desk, x, 35);
        ScoreController s = go.AddComponent<ScoreController>();
        s.ScoreText = Text("Total", go, 0, 0);
        UIScrollList list = Obj("Rounds", go, 0, -4).AddComponent<UIScrollList>();
        list.itemSpacing = 3;
        list.viewLength = 33;
        s.List = list;
        s.ScoreLinaPrefab = linePrefab;
        s.ComboLineScoreText = Enumerable.Range(0, 6).Select(i => Text("Line" + (i + 1) + "Score", desk, comboX, -8 - 5 * i)).ToList();
        return s;
    }

    static HaloController Halo(GameObject desk)
    {
        // At z -0.01, just in front of the desk. Both halo parts start at the desk's origin.
        GameObject go = Obj("Halo", desk, 0, 0, -0.01f);
        HaloController h = go.AddComponent<HaloController>();
        h.DeskHalo = Obj("DeskHalo", go, 0, 0);
        h.ComboLineHalo = Obj("ComboLineHalo", go, 0, 0);
        return h;
    }

    static List<GameObject> Places(GameObject desk)
    {
        // Seven places, x = -30 + 10i, from -30 to 30 at y 5. Each has an Animation, and the list
        // order is the index the scripts use.
        return Enumerable.Range(0, 7).Select(i =>
        {
            GameObject place = Obj("Place" + i, desk, -30 + 10 * i, 5);
            place.AddComponent<Animation>();
            return place;
        }).ToList();
    }

    static List<ComboLinePoints> ComboLines(GameObject desk)
    {
        return Enumerable.Range(0, 6).Select(l => new ComboLinePoints
        {
            Points = Enumerable.Range(0, 6).Select(i => Obj("Line" + (l + 1) + "Point" + i, desk, -25 + 10 * i, -8 - 5 * l)).ToList()
        }).ToList();
    }

    static Animation DeskAnimation(GameObject desk, string onLoh)
    {
        // Each clip gets a length and a method name. Only the Loh clip's method differs between
        // the solo desk and the two-player desk.
        Animation a = desk.AddComponent<Animation>();
        a.AddClip("Cup", 1f, "EndThrow");
        a.AddClip("Adding", 1f, "AddingThrow");
        a.AddClip("Loh", 1.5f, onLoh);
        return a;
    }

    static List<GameObject> Build(string server)
    {
        List<GameObject> roots = new List<GameObject>();
        // The camera sits at z -30. Display.Covered and Display.Click cast from this z, so every
        // layer offset in this scene is measured against it.
        GameObject camera = Obj("Main Camera", null, 0, 0, -30);
        camera.AddComponent<Camera>();
        roots.Add(camera);

        GameObject soundGo = Obj("Sound", null, 0, 0);
        SoundController sound = soundGo.AddComponent<SoundController>();
        // The array follows the order of these names, and the scripts pick clips from it by
        // position.
        sound.SoundClips = new[] { "adding show", "button click", "sound 2", "fry pan", "game over bad", "shaky click", "game over", "hohotale" }
            .Select(n => new AudioClip { name = n }).ToArray();
        sound.MusicClips = new[] { new AudioClip { name = "music 0" } };
        sound.SoundSource = soundGo.AddComponent<AudioSource>();
        sound.MusicSource = soundGo.AddComponent<AudioSource>();
        roots.Add(soundGo);

        // ---- prefabs ----
        List<CubicController> dice = Enumerable.Range(1, 6).Select(n =>
        {
            // All six dice start at y 100, outside the view. The one list is handed to both desks,
            // so the two desks share the same dice objects.
            GameObject go = Obj("Die" + n, null, 0, 100);
            go.tag = "Cubic";
            go.AddComponent<Collider>().size = new Vector3(4, 4, 1);
            CubicController c = go.AddComponent<CubicController>();
            c.Number = n;
            c.Face = go.AddComponent<MeshRenderer>();
            // The textures are indexed by die state: 0 is on the desk, 1 is scoring, 2 is not
            // scoring. Display reads states 1 and 2 with the same meaning.
            c.StateTextures = new Texture[] { Blank("on desk"), Blank("scoring"), Blank("not scoring") };
            return c;
        }).ToList();

        GameObject bracketGo = Obj("Bracket", null, 0, 0, -1);
        BracketController bracket = bracketGo.AddComponent<BracketController>();
        // Three bracket shapes of different sizes and one points text. The same object serves as
        // BracketSource for both desks.
        bracket.Brackets = new[] { Obj("OneDie", bracketGo, 0, 0), Obj("ThreeDice", bracketGo, 0, 0), Obj("SixDice", bracketGo, 0, 0) };
        bracket.Text = Text("Points", bracketGo, 0, 0);

        // One row template is shared by all three score tables, each of which copies it per round.
        GameObject scoreLine = Obj("Round", null, 0, 0);
        ScoreLineController line = scoreLine.AddComponent<ScoreLineController>();
        line.MinilevelNumber = Text("Number", scoreLine, -3, 0);
        line.MinilevelScore = Text("Points", scoreLine, 1, 0);
        line.GuaranteedScore = Text("Guaranteed", scoreLine, 5, 0);
        line.GuaranteedPicture = Obj("GuaranteedMark", scoreLine, 5, 0);

        GameObject shade = Obj("Shade", null, 0, 0);
        // The error window is at z 0, the combinations window at -16 and the opponent-left window
        // at -12. More negative is nearer the camera, so the combinations window covers the
        // others.
        MessageController error = Message("Error", 0, "", "", "CloseError");
        MessageController combinations = Message("Combinations", -16, "Combinations",
            "1: 100, 5: 50, three of a kind: 100 x number, three 1s: 1000, each more of a kind adds as much again; three pairs: 750; 1 to 6: 1000", "CloseCombinations");
        MessageController opponentLeft = Message("OpponentLeft", -12, "Game over", "Your opponent has left the game.", "CloseMessage");

        GameObject bonusGo = Obj("DailyBonus", null, 0, 0, -15);
        Backdrop(bonusGo);
        CongDayController bonus = bonusGo.AddComponent<CongDayController>();
        Text("Caption", bonusGo, 0, 6, "Daily bonus");
        bonus.ChipsText = Text("Chips", bonusGo, 0, 2);
        Button("CloseBonus", bonusGo, 0, -6, bonus, "Close");

        GameObject buyChipsGo = Obj("BuyChips", null, 0, 0, -12);
        Backdrop(buyChipsGo);
        BuyChipsController buyChips = buyChipsGo.AddComponent<BuyChipsController>();
        string[] packs = { "Chips100", "Chips300", "Chips1000", "Chips3000", "Chips10000" };
        // Pack i is wired to Set_i, so Chips100 calls Set_0 and Chips10000 calls Set_4. The
        // buttons sit at x -20 to 20, 10 apart.
        for (int i = 0; i < packs.Length; i++) Button(packs[i], buyChipsGo, -20 + 10 * i, 5, buyChips, "Set_" + i);
        Button("Buy", buyChipsGo, -6, -6, buyChips, "BuyChips");
        Button("CloseStore", buyChipsGo, 6, -6, buyChips, "OnClose");

        // The invitation window and its rows of five friends
        GameObject friendsLineGo = Obj("FriendsLine", null, 0, 0);
        // Each row holds five small pictures, at x -20 to 20. A tap on one calls its
        // OnChangeState, and the invite window fills its list with copies of this row.
        FriendPicsLineController friendsLine = friendsLineGo.AddComponent<FriendPicsLineController>();
        for (int i = 0; i < 5; i++)
        {
            // The picture itself gets the collider and the button, so its whole 6 by 6 area
            // answers taps.
            UserPicController upc = UserPic(Obj("Friend" + (i + 1), friendsLineGo, -20 + 10 * i, 0), "OnChangeState");
            upc.SimpleMode = true;
            friendsLine.UserPics.Add(upc);
        }
        GameObject inviteGo = Obj("InviteFriends", null, 0, 0, -12);
        Backdrop(inviteGo);
        InviteFriendsController invite = inviteGo.AddComponent<InviteFriendsController>();
        invite.FriendsLine = friendsLineGo;
        // The list sits at y 20, with 8 units per row and a 30-unit view.
        UIScrollList friendsHolder = Obj("Friends", inviteGo, 0, 20).AddComponent<UIScrollList>();
        friendsHolder.itemSpacing = 8;
        friendsHolder.viewLength = 30;
        invite.FriendsHolder = friendsHolder;
        invite.SendRequestBtn = Button("SendInvites", inviteGo, -8, -20, invite, "SendRequest");
        Button("CancelInvite", inviteGo, 8, -20, invite, "Cancel");

        // A parentless invite button that the leaderboard uses as a template for invite slots.
        GameObject inviteSlot = InviteButton(null, inviteGo);
        GameObject userPic = Obj("UserPic", null, 0, 0);
        // The template carries its own invite button, which starts inactive.
        UserPicController userPicTemplate = UserPicTemplate(userPic, inviteGo);

        // The solo desk and its windows
        GameObject trainingGo = Obj("Tutorial", null, 0, 30, -8);
        TrainingController training = trainingGo.AddComponent<TrainingController>();
        string[] hints = { "Roll the dice", "Pick a scoring die", "Roll the other dice", "Pick dice to make 300", "Save your points",
            "Roll", "Pick the four 1s", "Roll again", "Roll", "Pick all six dice", "Hot dice: roll all six again", "Pick and save", "Roll: the game is yours" };
        // The steps keep the order of the hints (Step0 to Step12). All of them sit at the training
        // object's origin, which is world (0, 30).
        training.Steps = hints.Select((h, i) => Text("Step" + i, trainingGo, 0, 0, h).gameObject).ToList();

        GameObject gameOverGo = Obj("GameOver", null, 0, 0, -10);
        Backdrop(gameOverGo);
        GameOverController gameOver = gameOverGo.AddComponent<GameOverController>();
        Text("Caption", gameOverGo, 0, 12, "Game over");
        gameOver.ScoreText = Text("Score", gameOverGo, 0, 8);
        // Top1 to Top3 sit at y 3, 0 and -3, below the score at 8.
        gameOver.PlaceScores = Enumerable.Range(1, 3).Select(i => Text("Top" + i, gameOverGo, 0, 6 - 3 * i)).ToArray();
        Button("PlayAgain", gameOverGo, -8, -8, gameOver, "PlayAgain");
        Button("BackToMenu", gameOverGo, 8, -8, gameOver, "BackToLobby");

        // Both chips windows share one layout. Only the winning window gets the Continue and Share
        // buttons.
        GameObject chipsWinGo = ChipsGameOver("ChipsWin", "You won!", true);
        GameObject chipsLoseGo = ChipsGameOver("ChipsLose", "You did not reach the target score", false);

        GameObject giveChipsGo = Obj("TopScoreChips", null, 0, 0, -12);
        Backdrop(giveChipsGo);
        GiveChipsController giveChips = giveChipsGo.AddComponent<GiveChipsController>();
        Text("Caption", giveChipsGo, 0, 6, "New top score!");
        giveChips.ScoreText = Text("Score", giveChipsGo, 0, 3);
        giveChips.ChipsText = Text("Chips", giveChipsGo, 0, 0);
        Button("TakeChips", giveChipsGo, 0, -6, giveChips, "TakeChips");

        // At z -14, this window lies in front of the z -10 and z -12 windows but behind the z -15
        // daily bonus and the z -16 combinations window.
        GameObject combinationGo = Obj("Combination", null, 0, 0, -14);
        Backdrop(combinationGo);
        CollectCombinationController combination = combinationGo.AddComponent<CollectCombinationController>();
        combination.NameText = Text("Name", combinationGo, 0, 4);
        combination.WorthText = Text("Worth", combinationGo, 0, 0);
        Button("CloseCombination", combinationGo, 0, -6, combination, "Close");

        GameObject buyRoundsGo = Obj("ExtraRounds", null, 0, 0, -10);
        Backdrop(buyRoundsGo);
        BuyRoundsController buyRounds = buyRoundsGo.AddComponent<BuyRoundsController>();
        Text("Caption", buyRoundsGo, 0, 6, "Buy extra rounds?");
        // Buy_1, Buy_2 and Buy_3 are separate methods, one per button, spaced 15 units apart.
        Button("BuyOneRound", buyRoundsGo, -15, 0, buyRounds, "Buy_1");
        Button("BuyTwoRounds", buyRoundsGo, 0, 0, buyRounds, "Buy_2");
        Button("BuyThreeRounds", buyRoundsGo, 15, 0, buyRounds, "Buy_3");
        Button("No", buyRoundsGo, 0, -6, buyRounds, "No");

        GameObject deskGo = Obj("Desk", null, 0, 0);
        DeskController desk = deskGo.AddComponent<DeskController>();
        // The solo desk's Loh clip calls SaveCurrentMinilevel.
        DeskAnimation(deskGo, "SaveCurrentMinilevel");
        desk.AddingTable = Text("HotDice", deskGo, 0, 15, "Hot dice!").gameObject;
        // The solo player is drawn at the top right (30, 32) and the score table at the far left
        // (-45). Its combo scores sit at x 35, just right of the last combo point at 25.
        desk.Player1 = Player("Player", deskGo, 30, 32, false);
        desk.NoAvatar = Blank("no avatar");
        desk.Halo = Halo(deskGo);
        desk.ScoreTable = ScoreTable("Score", deskGo, -45, 35, scoreLine);
        desk.ThrowButton = Button("Roll", deskGo, 40, 20, desk, "Roll");
        desk.SaveButton = Button("Save", deskGo, 40, 15, desk, "Save");
        // BackButton keeps the GameObject, not the UIButton.
        desk.BackButton = Button("Back", deskGo, -40, -38, desk, "Back").gameObject;
        Button("Combinations", deskGo, 40, -38, desk, "ClickHelp", 12);
        desk.Cubics = dice;
        desk.BracketSource = bracketGo;
        desk.PointsOnDesk = Places(deskGo);
        desk.PointsOnComboLine = ComboLines(deskGo);
        desk.TrainingWindow = trainingGo;
        desk.GameOverWindow = gameOverGo;
        desk.ChipsGameOverBadWindow = chipsLoseGo;
        desk.ChipsGameOverGoodWindow = chipsWinGo;
        desk.GiveChipsWindow = giveChipsGo;
        desk.CollectCombinationWindow = combinationGo;
        desk.BuyRoundsWindow = buyRoundsGo;
        // The solo desk and the two-player desk share one combinations window.
        desk.CombinationsWindow = combinations.gameObject;

        // The two-player desk
        GameObject endGo = Obj("MatchEnd", null, 0, 0, -10);
        Backdrop(endGo);
        MultiplayerEndController end = endGo.AddComponent<MultiplayerEndController>();
        end.ResultText = Text("Result", endGo, 0, 12);
        // The end window shows both players side by side, at x -15 and 15.
        end.Player1 = Player("Me", endGo, -15, 4, true);
        end.Player2 = Player("Rival", endGo, 15, 4, true);
        Button("Continue", endGo, 0, -14, end, "Continue");

        GameObject multiGo = Obj("MultiDesk", null, 0, 0);
        MultiDeskController multi = multiGo.AddComponent<MultiDeskController>();
        // On the two-player desk, the Loh clip calls LohThrow instead.
        DeskAnimation(multiGo, "LohThrow");
        multi.Bet = Text("Bet", multiGo, 0, 35);
        multi.AddingTable = Text("HotDice", multiGo, 0, 15, "Hot dice!").gameObject;
        multi.Player1 = Player("Me", multiGo, -25, 32, false);
        multi.Player2 = Player("Rival", multiGo, 25, 32, false);
        multi.NoAvatar = Blank("no avatar");
        multi.Halo = Halo(multiGo);
        // The two score tables sit at x -45 and 45. Their combo scores go at x 33 and 40, so all
        // twelve texts share the desk's six rows.
        multi.ScoreTable1 = ScoreTable("MyScore", multiGo, -45, 33, scoreLine);
        multi.ScoreTable2 = ScoreTable("RivalScore", multiGo, 45, 40, scoreLine);
        multi.ThrowButton = Button("Roll", multiGo, 36, 20, multi, "Roll");
        multi.SaveButton = Button("Save", multiGo, 36, 15, multi, "Save");
        Button("BackToMenu", multiGo, -40, -38, multi, "BackToLobby", 12);
        Button("Combinations", multiGo, 40, -38, multi, "ClickHelp", 12);
        multi.Cubics = dice;
        multi.BracketSource = bracketGo;
        multi.PointsOnDesk = Places(multiGo);
        multi.PointsOnComboLine = ComboLines(multiGo);
        // The timers sit on either side of the bet text, at x -12 and 12, all at y 35.
        multi.TimerLeft = Timer("MyTimer", multiGo, -12);
        multi.TimerRight = Timer("RivalTimer", multiGo, 12);
        multi.MultiplayerEnd = endGo;
        multi.CombinationsWindow = combinations.gameObject;
        multi.LeftGameWindow = opponentLeft.gameObject;

        // ---- the scene ----
        GameObject listGo = Obj("PlayersList", null, 0, -300, -5);
        PlayersListController players = listGo.AddComponent<PlayersListController>();
        roots.Add(listGo);

        GameObject directorGo = Obj("Director", null, 0, 0);
        Director director = directorGo.AddComponent<Director>();
        director.NoSplashScreen = true;
        director.ErrorWindow = error.gameObject;
        director.Shade = shade;
        director.DailyBonus = bonusGo;
        director.MultiDesk = multiGo;
        // The chips text is its own root at y 300, not a child of the director, so it is added to
        // the roots separately.
        director.ChipsText = Text("ChipsText", null, 0, 300);
        roots.Add(directorGo);
        roots.Add(director.ChipsText.gameObject);

        // The menu is parked at y -100. Its buttons are laid out as if the menu were at the
        // origin.
        GameObject menuGo = Obj("MainMenu", null, 0, -100);
        MainMenuController menu = menuGo.AddComponent<MainMenuController>();
        menu.LoginWithFBBtn = Button("LoginWithFB", menuGo, -20, 20, menu, "LoginWithFB", 12);
        menu.LoginWithFBBtn.gameObject.AddComponent<Animation>();
        Button("MoreChips", menuGo, -25, 27.7f, menu, "MoreChips");
        Button("PlaySolo", menuGo, 0, 15, menu, "PlaySolo", 12);
        menu.PlayWOBtn = Button("PlayMulti", menuGo, 0, 10, menu, "PlayMulti", 12);
        menu.PlayChipsBtn = Button("PlayChips", menuGo, 0, 5, menu, "PlayChips", 12);
        menu.JoinVipBtn = Button("JoinVIP", menuGo, 0, 0, menu, "JoinVIP", 12);
        Button("HelpLeft", menuGo, -45, 5, menu, "HelpLeftClick");
        Button("HelpRight", menuGo, 45, 5, menu, "HelpRightClick");
        GameObject bannerGo = Obj("Banner", menuGo, 25, 25);
        BannerCustomLoader banner = bannerGo.AddComponent<BannerCustomLoader>();
        banner.Content = Obj("Ad", bannerGo, 0, 0);
        banner.Picture = Picture("AdPicture", banner.Content, 0, 0);
        Button("BannerBtn", banner.Content, 0, 0, menu, "Banner", 10, 4);
        // The ad, its picture and its button start inactive. The banner loader is given Content to
        // show later.
        banner.Content.SetActiveRecursively(false);
        menu.bannerLoader = banner;
        menu.GameDesk = deskGo;
        menu.MultiDesk = multiGo;
        menu.ByeChipsWind = buyChipsGo;
        director.MainMenu = menuGo;
        roots.Add(menuGo);

        // The leaderboard panel
        players.ClosedPos = new Vector3(0, -60, -5);
        players.OpenedPos = new Vector3(0, -25, -5);
        players.UserPicTemplate = userPic;
        players.InviteFriendsTemplate = inviteSlot;
        players.ShowHideBtn = Button("Leaderboard", listGo, 0, 22, players, "ShowHide", 12);
        for (int i = 0; i < 3; i++)
        {
            // The three top players sit at x -45, -37 and -29. They use the invite-capable
            // template, so each can show its own invite button.
            UserPicController top = UserPicTemplate(Obj("Top" + (i + 1), listGo, -45 + 8 * i, 0), inviteGo);
            players.TopPlayers.Add(top);
        }
        UIScrollList container = Obj("Players", listGo, -20, 0).AddComponent<UIScrollList>();
        container.horizontal = true;
        container.itemSpacing = 8;
        // A horizontal strip with 8 units per item and a 48-unit view, starting at x -20.
        container.viewLength = 48;
        players.PLContainer = container;
        Button("Friends", listGo, -45, 8, players, "SwitchScopeToFriends");
        Button("AllPlayers", listGo, -36, 8, players, "SwitchScopeToAll");
        Button("ByChips", listGo, -24, 8, players, "SwitchSortingToChips");
        Button("ByRating", listGo, -15, 8, players, "SwitchSortingToRaiting");
        Button("ByScore", listGo, -6, 8, players, "SwitchSortingToScores");
        string[] scrolls = { "ScrollAllLeft", "ScrollOneLeft", "ScrollOneRight", "ScrollAllRight" };
        // The scroll buttons sit at x 8, 18, 28 and 38. Each button's name is also the method it
        // calls.
        for (int i = 0; i < 4; i++) players.ScrollingButtons.Add(Button(scrolls[i], listGo, 8 + 10 * i, 8, players, scrolls[i]));
        players.SendChipsBtn = Button("SendChips", listGo, 40, -7, players, "SendChips", 10);
        players.SendChipsBtn.gameObject.AddComponent<Animation>();
        players.SendChipsAvatar = Picture("SendChipsTo", listGo, 47, -7);

        // Parked at x 100, beyond |x| 50. All five slides are stacked at the help screen's origin.
        GameObject helpGo = Obj("Help", null, 100, 0);
        HelpController help = helpGo.AddComponent<HelpController>();
        help.bcgrds = Enumerable.Range(1, 5).Select(i => Picture("Slide" + i, helpGo, 0, 0).gameObject).ToArray();
        // Page i's text shows "Help page i of 5". The slides and page texts are two parallel
        // arrays of five.
        help.bcgrds2 = Enumerable.Range(1, 5).Select(i => Text("Page" + i, helpGo, 0, -15, "Help page " + i + " of 5").gameObject).ToArray();
        help.leftB = Button("Left", helpGo, -40, 0, help, "toLeft");
        help.rightB = Button("Right", helpGo, 40, 0, help, "toRight");
        Button("CloseHelp", helpGo, 40, 30, help, "CloseClick");
        director.GameHelp = helpGo;
        roots.Add(helpGo);

        // Parked at y 100. The three value texts sit at x 0, each with down and up buttons at x
        // -20 and 20 on its row.
        GameObject betGo = Obj("Bet", null, 0, 100);
        SetBetController bet = betGo.AddComponent<SetBetController>();
        bet.GameDesk = deskGo;
        Text("BetCaption", betGo, -10, 10, "Bet");
        bet.BetText = Text("BetValue", betGo, 0, 10);
        Button("BetDown", betGo, -20, 5, bet, "BetDown");
        Button("BetUp", betGo, 20, 5, bet, "BetUp");
        Text("TargetCaption", betGo, -10, 0, "Target");
        bet.ScoreText = Text("TargetValue", betGo, 0, 0);
        Button("TargetDown", betGo, -20, -5, bet, "TargetDown");
        Button("TargetUp", betGo, 20, -5, bet, "TargetUp");
        Text("PrizeCaption", betGo, -10, -10, "Prize");
        bet.PrizeText = Text("PrizeValue", betGo, 0, -10);
        bet.StartBtn = Button("StartChipsGame", betGo, 0, -18, bet, "StartGame", 14);
        Button("BackToMenu", betGo, -40, -38, bet, "Back", 12);
        director.SetBet = betGo;
        roots.Add(betGo);

        // Parked far off at (-500, -500).
        GameObject lobbyGo = Obj("Lobby", null, -500, -500);
        MultiplayerLobbyController lobby = lobbyGo.AddComponent<MultiplayerLobbyController>();
        UIScrollList tables = Obj("Tables", lobbyGo, 0, 22).AddComponent<UIScrollList>();
        tables.itemSpacing = 8;
        tables.viewLength = 48;
        lobby.TablesList = tables;
        lobby.TablesLine = TablesLine();
        string[] rooms = { "Free", "Room50", "Silver", "Gold", "Platinum" };
        string[] switches = { "SwitchToFree", "SwitchTo50", "SwitchToVipSilver", "SwitchToVipGolden", "SwitchToVipPlatinum" };
        // The room buttons sit at x -30 to 30, 15 apart, at y 33. The two access windows'
        // backdrops stop at y 30, so these buttons stay reachable while either window is open.
        for (int i = 0; i < 5; i++) Button(rooms[i], lobbyGo, -30 + 15 * i, 33, lobby, switches[i], 10);
        Button("Refresh", lobbyGo, 40, -38, lobby, "InvokeUpdate", 10);
        Button("BackToMenu", lobbyGo, -40, -38, lobby, "Hide", 12);
        lobby.VIPSilverAccess = Obj("SilverAccess", lobbyGo, 0, 0, -3);
        Backdrop(lobby.VIPSilverAccess, 30);
        Text("Caption", lobby.VIPSilverAccess, 0, 10, "VIP silver room: chips needed");
        lobby.VIPSilverChipsNeededText = Text("ChipsNeeded", lobby.VIPSilverAccess, 0, 6);
        // GetChips and SilverForChips share the spot (-15, 0) in the silver access window.
        // GetChips calls the main menu's MoreChips, not a lobby method.
        lobby.VIPSilverBuyChipsBtn = Button("GetChips", lobby.VIPSilverAccess, -15, 0, menu, "MoreChips", 10).gameObject;
        lobby.VIPSilverBecomeVIPByChipsBtn = Button("SilverForChips", lobby.VIPSilverAccess, -15, 0, lobby, "BuySilverChips", 14).gameObject;
        Button("BuySilver", lobby.VIPSilverAccess, 15, 0, lobby, "BuySilver", 10);
        // Both access windows are built complete and then deactivated with their children.
        lobby.VIPSilverAccess.SetActiveRecursively(false);
        lobby.VIPGPAccess = Obj("GoldPlatinumAccess", lobbyGo, 0, 0, -3);
        Backdrop(lobby.VIPGPAccess, 30);
        Text("Caption", lobby.VIPGPAccess, 0, 10, "VIP gold and platinum rooms");
        lobby.VIPGPAccessBuyGoldBtn = Button("BuyGold", lobby.VIPGPAccess, -15, 0, lobby, "BuyGold", 10);
        Button("BuyPlatinum", lobby.VIPGPAccess, 15, 0, lobby, "BuyPlatinum", 12);
        lobby.VIPGPAccess.SetActiveRecursively(false);
        menu.MultiplayerLobby = lobby;
        roots.Add(lobbyGo);

        // Parked at y -400.
        GameObject newTableGo = Obj("NewTable", null, 0, -400);
        Backdrop(newTableGo);
        CCTableController newTable = newTableGo.AddComponent<CCTableController>();
        Text("Caption", newTableGo, 0, 12, "New table");
        newTable.BetText = Text("TableBet", newTableGo, 0, 6);
        Button("TableBetDown", newTableGo, -15, 6, newTable, "BetDown");
        Button("TableBetUp", newTableGo, 15, 6, newTable, "BetUp");
        newTable.BlitzText = Text("GameKind", newTableGo, 0, 0);
        Button("Blitz", newTableGo, 15, 0, newTable, "SwitchBlitz");
        Button("CreateTable", newTableGo, -8, -8, newTable, "Create", 12);
        Button("CloseTable", newTableGo, 8, -8, newTable, "Hide", 12);
        lobby.CCtableRef = newTable;
        roots.Add(newTableGo);

        // Parked at y 200. Its only button leads into the tutorial.
        GameObject firstGo = Obj("FirstPlay", null, 0, 200);
        FirstPlayDialogController first = firstGo.AddComponent<FirstPlayDialogController>();
        Text("Caption", firstGo, 0, 6, "Welcome to Farkle!");
        Button("Tutorial", firstGo, 0, -4, first, "On_click", 12);
        director.FirstPlayDialog = firstGo;
        roots.Add(firstGo);

        // The three waiting texts share the spot y -200. Each gets a backdrop and is added as a
        // root.
        director.WaitForLoginWnd = Text("WaitForLogin", null, 0, -200, "Logging in with Facebook...").transform;
        director.WaitForOpponentWnd = Text("WaitForOpponent", null, 0, -200, "Waiting for an opponent...").transform;
        // Cancelling the wait for an opponent goes to the new-table controller, not to the
        // director.
        Button("CancelTable", director.WaitForOpponentWnd.gameObject, 0, -6, newTable, "CancelWaiting", 12);
        director.WaitingWnd = Text("Waiting", null, 0, -200, "Please wait...").transform;
        foreach (Transform waiting in new[] { director.WaitForLoginWnd, director.WaitForOpponentWnd, director.WaitingWnd })
        {
            Backdrop(waiting.gameObject);
            roots.Add(waiting.gameObject);
        }

        roots.Add(Obj("Store", null, 0, 0).AddComponent<StoreKitUniversalController>().gameObject);
        FlurryController flurry = Obj("Flurry", null, 0, 0).AddComponent<FlurryController>();
        // This object gets the same server address as the rest of the scene.
        flurry.servAddr = server;
        flurry.androidApiKey = "FLURRY_ANDROID_KEY";
        roots.Add(flurry.gameObject);
        return roots;
    }

    /// <summary>
    /// The avatar fits within 5 by 5. The name sits 3.5 units above it and the score 3.5 units
    /// below, and the collider spans 6 by 6 around it.
    /// </summary>
    static UserPicController UserPic(GameObject pic, string onTap)
    {
        UserPicController upc = pic.AddComponent<UserPicController>();
        upc.MaxAvatarSize = new Vector2(5, 5);
        upc.AvatarMR = Picture("Avatar", pic, 0, 0);
        upc.NameLabel = Text("Name", pic, 0, 3.5f);
        upc.ScoreLabel = Text("Score", pic, 0, -3.5f);
        pic.AddComponent<Collider>().size = new Vector3(6, 6, 1);
        UIButton b = pic.AddComponent<UIButton>();
        b.scriptWithMethodToInvoke = upc;
        b.methodToInvoke = onTap;
        return upc;
    }

    static UserPicController UserPicTemplate(GameObject pic, GameObject inviteWindow)
    {
        // Unlike the friend-row pictures, a tap on this template calls OnClick.
        UserPicController upc = UserPic(pic, "OnClick");
        upc.InviteBtn = InviteButton(pic, inviteWindow);
        upc.InviteBtn.active = false;
        return upc;
    }

    static GameObject InviteButton(GameObject parent, GameObject inviteWindow)
    {
        // A null parent makes this a root-level object. It is 6 by 6 like a user picture, so it
        // fills a picture's slot.
        GameObject go = Obj("InviteFriend", parent, 0, 0, -0.5f);
        InvFriendBtnController ifb = go.AddComponent<InvFriendBtnController>();
        ifb.InviteWindow = inviteWindow;
        go.AddComponent<Collider>().size = new Vector3(6, 6, 1);
        UIButton b = go.AddComponent<UIButton>();
        b.scriptWithMethodToInvoke = ifb;
        b.methodToInvoke = "InviteFriends";
        return go;
    }

    static GameObject ChipsGameOver(string name, string caption, bool win)
    {
        GameObject go = Obj(name, null, 0, 0, -10);
        ChipsGameOverController c = go.AddComponent<ChipsGameOverController>();
        Backdrop(go);
        Text("Caption", go, 0, 12, caption);
        c.Score = Text("Score", go, 0, 8);
        c.Chips = Text("Chips", go, 0, 5);
        c.Multiplied = Text("Multiplied", go, 0, 2);
        Button("PlayAgain", go, -15, -8, c, "PlayAgain");
        Button("BackToMenu", go, 15, -8, c, "BackToLobby", 12);
        // In the winning window, Continue goes between PlayAgain at -15 and BackToMenu at 15, and
        // Share goes below it at y -13.
        if (win)
        {
            Button("Continue", go, 0, -8, c, "Continue");
            c.ShareButton = Button("Share", go, 0, -13, c, "Share");
        }
        return go;
    }

    static TimerController Timer(string name, GameObject desk, float x)
    {
        // The timer is placed 35 units up on the desk, level with the desk's bet text.
        GameObject go = Obj(name, desk, x, 35);
        TimerController t = go.AddComponent<TimerController>();
        t.TimerText = Text("Seconds", go, 0, 0);
        return t;
    }

    static GameObject TablesLine()
    {
        GameObject go = Obj("TablesLine", null, 0, 0);
        TablesLineController tlc = go.AddComponent<TablesLineController>();
        tlc.Slots = new GameObject[4];
        tlc.Names = new SpriteText[4];
        tlc.Bets = new SpriteText[4];
        tlc.Pictures = new MeshRenderer[4];
        tlc.BlitzMarks = new GameObject[4];
        for (int i = 0; i < 4; i++)
        {
            // There are four 20-wide slots at x -33, -11, 11 and 33, 2 units apart, spanning -43
            // to 43. Slot i calls OnSlot{i}, so the second slot calls OnSlot1.
            GameObject slot = Button("Slot" + (i + 1), go, -33 + 22 * i, 0, tlc, "OnSlot" + i, 20, 6).gameObject;
            tlc.Slots[i] = slot;
            tlc.Pictures[i] = Picture("Picture", slot, -7, 0);
            tlc.Names[i] = Text("Name", slot, 0, 1.5f);
            tlc.Bets[i] = Text("Bet", slot, 0, -1.5f);
            // Each slot shows its picture on the left at -7, its name and bet stacked in the
            // middle, and the blitz mark on the right at 7.
            tlc.BlitzMarks[i] = Text("BlitzMark", slot, 7, 0, "blitz").gameObject;
        }
        return go;
    }
}
