/*
 * Runs one networked two-player match of a Farkle-style dice game: the local player throws, moves
 * scoring dice onto combo lines, then saves or busts, and each action is sent to the opponent
 * through the server as a short comma-separated message. Update drives a two-state machine. SETUP
 * runs SetupParameters once. WORK then waits for the start message, reads mouse input while
 * Throwing, or replays the opponent's queued Messages, which GetCubics fills by polling. Throwing
 * marks whose turn it is and is flipped in Save, EndThrow, OnTimerEnd and message "4"; each flip
 * also swaps the active timer, buttons and ScoreTable. StartMultiplayerGame must run before the
 * first Update so that IDs, target score and turn order are set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using System.Security.Cryptography;
using System.Text;
using ServerClasses;

public enum GameType
{
    ONE_DEVICE = 0,
    MULTIPLAYER = 1,
    SINGLE = 2,
    ON_CHIPS = 3,
    ON_CHIPS_CONTINUE = 4,
}

/// <summary>
/// Update runs SETUP exactly once and then switches to WORK for the rest of the match.
/// </summary>
public enum States
{
    SETUP = 0,
    WORK = 1,
}

public delegate void GameCallback();
public delegate void GameCallbackInt(int _value);

/// <summary>
/// Awake publishes the instance through Controllers.MultiDesk and OnDestroy clears it, so that
/// static slot holds this desk while it exists.
/// </summary>
public class MultiDeskController : MonoBehaviour
{
    #region Variables
    /// <summary>
    /// Shows the pot, which StartMultiplayerGame sets to twice the per-player stake.
    /// </summary>
    public SpriteText Bet;
    private Animation _globalAnimation;
    /// <summary>
    /// Sequence counter sent as the t parameter and mixed into each message signature. Send
    /// increments it after building the URL, so every outgoing message gets a distinct value: 0, 1,
    /// 2 and so on.
    /// </summary>
    private int _sendMessages = 0;
    /// <summary>
    /// When set, it blocks StartThrow and stops Update from handling input or opponent moves; only
    /// a "5" message clears it from inside Update. It is also set after a bust and while the adding
    /// table is shown.
    /// </summary>
    private bool _wait;
    /// <summary>
    /// Target score: the match ends when a saved total reaches it. A value of exactly 5000 selects
    /// 10 for both timers' MaxCount, and any other value selects 30.
    /// </summary>
    private int _ReaquestScore;
    /// <summary>
    /// Per-player stake; the pot and the winner's payout are twice this value.
    /// </summary>
    private int _WinnerChips;
    /// <summary>
    /// Set by AddingThrow so that the next StartThrow first calls Reset and throws six fresh dice.
    /// </summary>
    private bool _add = false;

    /// <summary>
    /// SetupParameters appends three values from PlayerPrefs, keys HighScore_0 to HighScore_2, each
    /// time it runs.
    /// </summary>
    public List<int> HighScore = new List<int>();
    
    private GameType typeOfGame;
    /// <summary>
    /// Signature computed from the local ID alone, without a counter, and sent with every poll in
    /// GetCubics.
    /// </summary>
    private string _code;
    
    #region Play GUI
    public States WorkState;
    public GameObject AddingTable;
    public bool UsedID;

    /// <summary>
    /// Персонаж 1
    /// </summary>
    public PlayerController Player1;
    /// <summary>
    /// ID_1 is the local user id taken from Controllers.PLController; ID_2 is the opponent's,
    /// parsed in StartMultiplayerGame and used in Send URLs and signatures.
    /// </summary>
    public long ID_1 = 0;

    /// <summary>
    /// Персонаж 2
    /// </summary>
    public PlayerController Player2;
    public long ID_2 = 0;
    public string Player2Name;
    /// <summary>
    /// Player2Wins and Player2Rating are filled by GetPlayer2RatingWins and adjusted locally in
    /// CreateGameoverWindow before being shown.
    /// </summary>
    public int Player2Wins = 0;
    public int Player2Rating = 0;
    /// <summary>
    /// Fallback texture used when the opponent's avatar download fails.
    /// </summary>
    public Texture NoAvatar;
    /// <summary>
    /// Нимб
    /// </summary>
    public HaloController Halo;
    /// <summary>
    /// Таблицы результатов * 2
    /// </summary> 
    public ScoreController ScoreTable1;
    public ScoreController ScoreTable2;

    /// <summary>
    /// Количество проваленных игроком1 и игроком2 в 
    /// своем ходе
    /// </summary>
    public int Loh1 = 0;
    /// <summary>
    /// Each reaches 3 on the third bust in a row; that bust subtracts 1000 from the guaranteed
    /// score and the counter returns to 0. Loh1 is zeroed on a save and Loh2 on message "3".
    /// </summary>
    public int Loh2 = 0;

    /// <summary>
    /// Кнопки на экране
    /// </summary>
    public UIButton ThrowButton;
    /// <summary>
    /// SaveButton is enabled only for the thrower, once the current mini-level plus the guaranteed
    /// score reaches 300.
    /// </summary>
    public UIButton SaveButton;
    /// <summary>
    /// Also works as the flag "every die on the current combo line scores": CheckScore sets it to
    /// true, and GetCubicScore clears it for any non-scoring group.
    /// </summary>
    public bool ShowThrowButton = false;
    #endregion

    #region Game Variables

    #region Cubics

    /// <summary>
    /// список кубиков на столе
    /// </summary>
    public List<CubicController> Cubics;
    /// <summary>
    /// Бирка на норму
    /// </summary>
    public GameObject BracketSource;
    /// <summary> 
    /// список бирок
    /// </summary>
    public List<BracketController> Brackets;
    /// <summary>
    /// Первый бросок, количество кубиков, которые надо сгененрировать
    /// количество исользованных кубиков
    /// номер комбосета
    /// </summary>
    public bool FirstTime = false;
    /// <summary>
    /// True while it is the local player's turn. It decides which ScoreTable and timer receive
    /// updates and whether dice come from the random generator or from opponent messages.
    /// </summary>
    public bool Throwing = false;
    /// <summary>
    /// Set by StartThrow: 6 on a first throw, the number of dice left on the desk on a rethrow, or
    /// the number of types received in a "0" message.
    /// </summary>
    public int CubicsNeedToGenerate;
    /// <summary>
    /// Dice moved to combo lines during this turn; reaching 6 with all of them scoring opens the
    /// adding table.
    /// </summary>
    public int CubicsUsingOnMinilevel = 0;

    /// <summary>
    /// Index into ScoreTable1.ScoreLines, used by CheckScore's save threshold and by OnTimerEnd. It
    /// advances only on the local player's side.
    /// </summary>
    public int CurrentMinilevel = 0;
    /// <summary>
    /// Index into PointsOnComboLine and ComboLineScore. It restarts at 0 on a first throw and
    /// advances by one on each rethrow.
    /// </summary>
    public int CurrentComboLine = 0;

    /// <summary>
    /// Кубики активные, которые выпали после броска на игре
    /// </summary>
    public List<CubicController> ThrowCubics;
    /// <summary>
    /// Кубики, полученные от противника (тип кубика и его позиция)
    /// </summary>
    public List<int> ManuallyGenerated;
    /// <summary>
    /// Runs parallel to ManuallyGenerated: entry i is the desk place of the die whose type is
    /// ManuallyGenerated[i]. Both lists are filled from a "0" message.
    /// </summary>
    public List<int> ManuallyPlaces;
    /// <summary>
    /// Тип текущей комбинации
    /// </summary>
    public CombinationType CurrentCollectCombination;
    /// <summary>
    /// Кубик который двигает пользователь
    /// </summary>
    public CubicController ActiveCubic;
    /// <summary>
    /// активные кубики, используемые для проверки на наличие выигрышных комбинаций
    /// </summary>
    public List<Pair> ActiveCubicsPair;
    #endregion

    #region Desk
    /// <summary>
    /// Возможные точки для кидания кубиков
    /// </summary>
    public List<GameObject> PointsOnDesk;
    /// <summary>
    /// Точки для хранения кубиков на строке комбинаций
    /// </summary>
    public List<ComboLinePoints> PointsOnComboLine;
    /// <summary>
    /// Список сообщений от сервера, который необходимо выполнить
    /// </summary>
    public List<string> Messages;
    #endregion

    #region timer

    /// <summary>
    /// TimerLeft counts the local player's turn and TimerRight the opponent's. Each turn change
    /// hides one and shows the other.
    /// </summary>
    public TimerController TimerRight;
    public TimerController TimerLeft;
    #endregion
    #endregion

    #region Prefabs

    /// <summary>
    /// Меню конца многопользовательской игры
    /// </summary>
    public GameObject MultiplayerEnd;
    /// <summary>
    /// Объект, подгружаемый для вывода начала разъяснения комбинаций на 
    /// экран
    /// </summary>
    public GameObject CombinationsWindow;
    /// <summary>
    /// Окно, выводимое по окончании времени многопользовательской игры
    /// </summary>
    public GameObject LeftGameWindow;
    #endregion

    #endregion

    #region System

    /// <summary>
    /// Событие нажатия на кнопку помощи
    /// </summary>
    public void ClickHelp()
    {
        Instantiate(CombinationsWindow);
        Controllers.soundController.PlaySound((int)Sounds.ON_BUTTON_CLICK);
    }

    /// <summary>
    /// Событие для кнопки вернуться в лобби
    /// </summary>
    public void BackToLobby()
    {
        // Moves the main menu back to the origin and reinitialises it, then destroys this desk,
        // which runs the cleanup in OnDestroy.
        Controllers.soundController.PlaySound((int)Sounds.ON_BUTTON_CLICK);
        Controllers.mainMenuController.transform.position = new Vector3(0,0,0);
        Controllers.mainMenuController.Init();
        Destroy(gameObject);
    }

    /// <summary>
    /// Same menu restore as BackToLobby but without destroying anything. The end window gets this
    /// as OnContinue after the desk has already destroyed itself.
    /// </summary>
    public void ContinueMultiplayer()
    {
        Controllers.soundController.PlaySound((int)Sounds.ON_BUTTON_CLICK);
        Controllers.mainMenuController.transform.position = new Vector3(0,0,0);
        Controllers.mainMenuController.Init();
    }
    #endregion

    #region MonoBehaviour
    void Awake()
    {
        // Caches the legacy Animation component; SetupParameters sets its layers and turns play
        // the Cup, Loh and Adding clips on it.
        _globalAnimation = animation;
        Controllers.MultiDesk = this;
    }

	void Start () {
	}
    void OnDestroy()
    {
        // Null entries are skipped because bracket objects may already be gone when the scene is
        // torn down.
        foreach (BracketController item in Brackets)
        {
            if (item != null)
            {
                Destroy(item.gameObject);
            }
        }
        Brackets.Clear();
        Controllers.MultiDesk = null;
    }
    #endregion
    #region Save & Reset
    /// <summary>
    /// Сохранение достигнутых результатов и передача хода следующему 
    /// игроку
    /// </summary>
    public void Save()
    {
        // Runs in two roles. When Throwing, the local player pressed save; otherwise the
        // opponent's "3" message arrived. The saved total is read from the side that just played,
        // before the board is cleared, and compared with the target score.
        if (Throwing)
        {
            // Слетание фарклов
            Loh1 = 0;
            // Сохранение результата до отправки данных
            int _r = ScoreTable1.Score;

            foreach (BracketController item in Brackets)
            {
                Destroy(item.gameObject);
            }
            Brackets.Clear();
            ActiveCubicsPair.Clear();

            // Message code 3 with a random number; the receiver's UpdateWaitThrowing only reads
            // the first field.
            string _m = "3," + UnityEngine.Random.Range(0,1000000);
            StartCoroutine(Send(_m + "&k=" + GetSecretCode(_m,ID_2.ToString(),_sendMessages)));

            // Reaching the target ends the match. CreateGameoverWindow destroys this object, so
            // nothing after it in this branch runs.
            if (_r >= _ReaquestScore)
            {
                Debug.Log("Я выиграл");
                CreateGameoverWindow(true);
            }
            else
            {
                // Must run while Throwing is still true: only then does it advance
                // CurrentMinilevel, clear the board and disable the buttons. Flipping first would
                // skip that branch.
                SaveCurrentMinilevel();
                Debug.Log("Я бросал. Передал значение и скрыл кнопки");
                ScoreTable2.Minilevel++;
                ScoreTable2.AddScoreLine(ScoreTable2.Minilevel);
                Throwing = !Throwing;

                // Polling starts after the flip because GetCubics loops only while Throwing is
                // false.
                StartCoroutine(GetCubics());
                TimerLeft.HideTimer(true);
                TimerRight.ShowTimer(true);
            }
        }
        else
        {
            // Opponent saved: their total is in ScoreTable2, and a new line opens on the local
            // table for the coming turn.
            int _r = ScoreTable2.Score;
            foreach (BracketController item in Brackets)
            {
                Destroy(item.gameObject);
            }
            Brackets.Clear();
            ActiveCubicsPair.Clear();

            if (_r >= _ReaquestScore)
            {
                Debug.Log("Противник выиграл");

                CreateGameoverWindow(false);
            }
            else
            {
                // Cleared so that the local StartThrow generates random dice instead of replaying
                // the opponent's last throw.
                ManuallyGenerated.Clear();
                ManuallyPlaces.Clear();
                ScoreTable1.Minilevel++;
                ScoreTable1.AddScoreLine(ScoreTable1.Minilevel);
                Reset();
                Debug.Log("Я не бросал. Получил сообщение");
                Throwing = !Throwing;
                ThrowButton.controlIsEnabled = true;
                SaveButton.controlIsEnabled = false;
                ShowThrowButton = true;
                TimerRight.HideTimer(true);
                TimerLeft.ShowTimer(true);
            }
        }	
    }
    /// <summary>
    /// Сохранение результатов за текущий минилевел
    /// и подготовка для перехода к следующему
    /// </summary>
    public void SaveCurrentMinilevel()
    {
        // Только бросающий разбирает кубики сохраняя результат
        if (Throwing)
        {
            // Передача хода другому игроку
            CurrentMinilevel++;
            // Clears the desk and all combo lines for the next turn. Only the thrower does this
            // here; the waiting side clears in its own message handlers.
            Reset();

            ThrowButton.controlIsEnabled = false;
            SaveButton.controlIsEnabled = false;

            ShowThrowButton = false;
        }
        // Both tables drop their per-line combo scores, whichever side was throwing.
        ScoreTable2.ResetComboScore();
        ScoreTable1.ResetComboScore();
    }
    /// <summary>
    /// Отчищает кубики с поля
    /// отчищает кубики с линии комбинаций 
    /// отчищает сохраненные броски для линии комбинаций
    /// </summary>
    public void Reset()
    {
        // Destroys every die object and empties the desk and combo-line lists, but leaves the
        // counters to StartThrow. Setting FirstTime makes the next throw use six dice.
        AddingTable.SetActiveRecursively(false);
        FirstTime = true;
        foreach (CubicController item in ThrowCubics)
        {
            Destroy(item.gameObject);
        }
        ThrowCubics.Clear();
        for (int i = 0; i < PointsOnComboLine.Count; i++)
        {
            foreach (CubicController item in PointsOnComboLine[i].Cubics)
            {
                Destroy(item.gameObject);
            }
            PointsOnComboLine[i].Cubics.Clear();
        }
        
        ScoreTable2.ResetComboScore();
        ScoreTable1.ResetComboScore();
    }
    #endregion
    #region Communications
    
    // Получение кубиков из сообщений
    public IEnumerator GetCubics()
    {
        // Keeps polling the server for the opponent's messages until Throwing turns true, so it
        // must be started only after the turn passes to the opponent.
        string page_text = string.Empty;
        do
        {
            // Each poll sends the local uid and the fixed _code signature.
            WWW page = new WWW(Controllers.ServerAddress + "farkle.php?m=6&uid=" + ID_1 + "&k=" + _code);
            yield return page;
            if (!string.IsNullOrEmpty(page.error))
            {
                Controllers.director.ShowError("Cannot connect to the server","Connection Error");
                BackToLobby();
                break;
            }
            page_text = page.text;
            
			// The exact empty-data reply means nothing is pending, so the loop waits one second.
			// Any other reply is parsed, and the next request goes out at once.
			if (page_text == "{\"Data\":[]}")
			{
				yield return new WaitForSeconds(1);
			}     
            else
			{
                // Messages with an Error set are dropped; otherwise every entry of Data is queued
                // in arrival order for UpdateWaitThrowing.
                MessageData _msg = JsonMapper.ToObject<MessageData>(page_text);
                Debug.Log(page_text);
				if (string.IsNullOrEmpty(_msg.Error))
				{
					if (_msg.Data != null && _msg.Data.Length > 0)
					{
						Messages.AddRange(_msg.Data);
                        Debug.Log("Получил сообщение");
					}
				}
			}
        }
        while (!Throwing);
    }
    // Сообщение для отправки второму участнику
    private IEnumerator Send(string _str)
    {
        // Callers build the signature from the current _sendMessages before starting this
        // coroutine, and the coroutine runs synchronously up to its first yield. The t parameter
        // therefore matches the counter value inside the signature.
        Debug.Log("Началась отправка :" + _str + " (Сообщение номер - " + _sendMessages + ")");
        // The caller's string already ends with "&k=<signature>", so k arrives as its own query
        // parameter after q.
        WWW page = new WWW(Controllers.ServerAddress + "farkle.php?m=5&uid=" + ID_1 + "&uid2="+ID_2+"&q=" + _str + "&t=" + _sendMessages);
        _sendMessages++;
        yield return page;
        // Any transport error abandons the match through BackToLobby; the message is not retried.
        if (!string.IsNullOrEmpty(page.error))
        {
            Controllers.director.ShowError("Cannot connect to the server", "Connection Error");
            Debug.Log("Ошибка отправки сообщения: " + page.error + " TEXT: " + page.text);
            BackToLobby();
        }
        else
        {
            Debug.Log("Отправил сообщение :" + _str);
        }
    } 
    #endregion
    #region Throwing
    /// <summary>
    /// Проверка нажатия на кнопку броска
    /// </summary>
    public void Roll()
    {
        // Button handler; the enabled state of the throw button is the only gate here, and
        // StartThrow adds the _wait gate.
        if (ThrowButton.controlIsEnabled)
        {
            StartThrow();
        }
    }
    /// <summary>
    /// Бросок кубиков при первом броске генерируется 6 кубиков, а при 
    /// последующих тогько столько кубиков, сколько не было использовано для
    /// последней строки комбинаций.
    /// </summary>
    public void StartThrow()
    {
        // Ignored while waiting for the start message, after a bust, during the adding table, or
        // while a throw is in flight, since StartThrow itself sets _wait.
        if (_wait)
        {
            return;
        }
        // After a hot-dice choice, Reset sets FirstTime, so the following branches treat this as a
        // fresh six-dice throw.
        if (_add)
        {
            Reset();
            _add = false;
        }
        _wait = true;
        ActiveCubicsPair.Clear();
        // Удаление бирок
        foreach (BracketController item in Brackets)
            Destroy(item.gameObject);
        Brackets.Clear();

        // COUNT means no combination has been recognised yet.
        CurrentCollectCombination = CombinationType.COUNT;
        AddingTable.SetActiveRecursively(false);
        // The waiting side takes its dice count from the received message instead of the desk.
        // Otherwise its line and counter bookkeeping follows the same rules as the local branches
        // below.
        if (ManuallyGenerated.Count > 0)
        {
            CubicsNeedToGenerate = ManuallyGenerated.Count;

            if (FirstTime)
            {
                CurrentComboLine = 0;
                CubicsUsingOnMinilevel = 0;
            }
            else
            {
                // Dice already on the current combo line lose the "Cubic" tag, so the raycast in
                // UpdateThrowing can no longer pick them up. Then the next combo line becomes
                // current.
                foreach (CubicController item in PointsOnComboLine[CurrentComboLine].Cubics)
                    item.transform.tag = "Untagged";
                CurrentComboLine++;
            }
        }
        else if (FirstTime)
        {
            CubicsNeedToGenerate = 6;
            CurrentComboLine = 0;
            CubicsUsingOnMinilevel = 0;
        }
        else
        {
            // Read before the desk dice are destroyed further down. For example, 2 dice kept from
            // 6 leave 4 to throw again.
            CubicsNeedToGenerate = ThrowCubics.Count;

            foreach(CubicController item in PointsOnComboLine[CurrentComboLine].Cubics)
                item.transform.tag = "Untagged";
            CurrentComboLine++;
        }
        
        
        // Appends one entry so that ComboLineScore has an index for CurrentComboLine; CheckScore
        // overwrites it with the line's score.
        if (Throwing)
        {
            ScoreTable1.ComboLineScore.Add(ScoreTable1.Minilevel);
            // Only the local turn timer restarts here. The opponent's timer restarts when their
            // "0" message is handled.
            TimerLeft.ResetTimer();
        }
        else
        {
            ScoreTable2.ComboLineScore.Add(ScoreTable2.Minilevel);
        }

        // The old desk dice are replaced by freshly instantiated ones, so placement, tags and
        // state start clean.
        foreach (CubicController item in ThrowCubics)
            Destroy(item.gameObject);
        ThrowCubics.Clear();
        
        FirstTime = false;
        // генерация новых кубиков
        CubicsGeneration();


        // Plays the Cup clip; EndThrow is public and is not called from inside this class.
        _globalAnimation.Play("Cup");
        ShowThrowButton = false;    
        ThrowButton.controlIsEnabled = false;
        SaveButton.controlIsEnabled = false;

        Controllers.soundController.PlaySound((int)Sounds.ON_SHAKY_CLICK);
    }
    /// <summary>
    /// При неудачном броске переход хода
    /// отчищаем кубики на линии комбинаций
    /// проверяем, был ли фаркл
    /// передаем значения для линии комбинаций 
    /// и стираем обработанные пары кубков
    /// разбираем ход
    /// </summary>
    public void EndThrow()
    {   
        // Judges the dice now on the desk. On a bust the turn passes at once; otherwise input is
        // re-enabled by clearing _wait. No message is sent for a bust here, because the waiting
        // side makes the same check on the identical dice it received.
        if (!IsLucky())
        {
            if (Throwing)
            {

                _globalAnimation.Play("Loh");
                Loh1++;
                // Third consecutive bust: 1000 is subtracted from the guaranteed score of the
                // current adding mini-level on the current score line.
                if (Loh1 == 3)
                {
                    ScoreTable1.ScoreLines[ScoreTable1.Minilevel].GuaranteedScoreArray[ScoreTable1.ScoreLines[ScoreTable1.Minilevel].CurrentAddingMinilevel] += -1000;
                    Loh1 = 0;
                }

                Debug.Log("Неудачно выбросил.");
                ScoreTable1.SetLohScore();
                // Удаление активных пар
                foreach (BracketController item in Brackets)
                {
                    Destroy(item.gameObject);
                }
                Brackets.Clear();
                ActiveCubicsPair.Clear();

                Debug.Log("Я неудачно выбросил. Передал значение и скрыл кнопки");

                // Opens the opponent's next score line before the turn flips to them.
                ScoreTable2.AddScoreLine(ScoreTable2.Minilevel + 1);
                Throwing = !Throwing;
                // Передача хода другому игроку
                CurrentMinilevel++;
                ThrowButton.controlIsEnabled = false;
                SaveButton.controlIsEnabled = false;
                ShowThrowButton = false;

                // Started after the flip so that the polling loop runs.
                StartCoroutine(GetCubics());
                TimerLeft.HideTimer(true);
                TimerRight.ShowTimer(true);
            }
            else
            {
                // Mirror branch for the opponent's bust, seen through the dice from their "0"
                // message. Afterwards the local player gets the throw button and their own timer.
                _globalAnimation.Play("Loh");
                Loh2++;
                if (Loh2 == 3)
                {
                    ScoreTable2.ScoreLines[ScoreTable2.Minilevel].GuaranteedScoreArray[ScoreTable2.ScoreLines[ScoreTable2.Minilevel].CurrentAddingMinilevel] += -1000;
                    Loh2 = 0;
                }

                Debug.Log("Неудачно выбросил.");
                ScoreTable2.SetLohScore();
                // The local table gets a new line, and the received dice lists are cleared so the
                // local turn rolls randomly.
                ScoreTable1.Minilevel++;
                ScoreTable1.AddScoreLine(ScoreTable1.Minilevel);
                foreach (BracketController item in Brackets)
                {
                    Destroy(item.gameObject);
                }
                Brackets.Clear();
                ManuallyGenerated.Clear();
                ManuallyPlaces.Clear();

                ShowThrowButton = true;
                ThrowButton.controlIsEnabled = true;
                Throwing = !Throwing;
                TimerRight.HideTimer(true);
                TimerLeft.ShowTimer(true);
            }

            Controllers.soundController.PlaySound((int)Sounds.ON_HOHOTALE);
            Halo.HideHalo();
            // After a bust, input and message handling stay blocked until LohThrow, AddingThrow or
            // a "5" message clears _wait.
            _wait = true;
        }
  
        else
        {
            // A scoring throw lets the thrower pick dice, or lets queued "1"/"2" messages replay
            // on the waiting side.
            _wait = false;
        }

        // Расстановка выпавших кубиков по местам на столе
        for (int i = 0; i < ThrowCubics.Count; i++)
        {
            // Each die is moved to its desk point and parented to it, whether or not the throw
            // scored. A "1" message later finds the die through GetComponentInChildren on that
            // point.
            ThrowCubics[i].transform.position = PointsOnDesk[ThrowCubics[i].PanelPlace].transform.position;
            ThrowCubics[i].transform.parent = PointsOnDesk[ThrowCubics[i].PanelPlace].transform;

            PointsOnDesk[ThrowCubics[i].PanelPlace].animation.Play();
        }


    }
    #endregion
    #region Function
    /// <summary>
    /// Генерация кубиков, у ожидающего игрока они берутся из сообщений 
    /// о броске противника
    /// </summary>
    private void CubicsGeneration()
    {
        // Набор символов для сервера
        string _genString = "0,";
        // Seven desk places exist for at most six dice, so the re-roll loop below always finds a
        // free place.
        bool[] _places = new bool[]{false,false,false,false,false,false,false};
        // Index into the Cubics prefab list, 0 to 5.
        int _generator = 0;
        // Builds the "0" message as type_place pairs joined by commas. For example, dice 2 at
        // place 4, 0 at place 1 and 5 at place 6 give "0,2_4,0_1,5_6".
        for (int i = 0; i < CubicsNeedToGenerate; i++)
        {
            // Random.Range(0, 1200) yields 0 to 1199, and % 6 maps it onto the six prefab indices.
            if (ManuallyGenerated.Count == 0)
                _generator = UnityEngine.Random.Range(0, 1200) % 6;
            else
                _generator = ManuallyGenerated[i];
            // Prefab order in Cubics is what links the index sent over the network to the die's
            // face value on both sides.
            CubicController _cubic = (CubicController)Instantiate(Cubics[_generator]);
            _genString += _generator + "_";
            // Generation order, used by Sort to break ties, so dice of equal value line up the
            // same way on both clients.
            _cubic.GeneredNumber = i;
            // Places are rolled only for local throws; received throws reuse the sender's places
            // index for index.
            if (ManuallyPlaces.Count == 0)
            {
                int _place = 0;
                // непосредственно генерация места на столе
                do
                {
                    // Random.Range(0, 700) % 7 gives a place from 0 to 6; taken places are
                    // re-rolled.
                    _place = UnityEngine.Random.Range(0, _places.Length * 100) % _places.Length;
                }
                while (_places[_place] == true);

                // Commas go between pairs but not after the last one, which keeps the Split(',')
                // on the receiving side free of an empty trailing field.
                if (i < CubicsNeedToGenerate-1)
                    _genString += _place + ",";
                else
                    _genString += _place;
                _places[_place] = true;
                _cubic.PanelPlace = _place;
            }
            else
            {
                _cubic.PanelPlace = ManuallyPlaces[i];
            }

            // New dice start where the prefab sits; EndThrow moves them to their desk points.
            _cubic.transform.position = Cubics[_generator].transform.position;

            ThrowCubics.Add(_cubic);
        }
       
        // Only the thrower broadcasts the throw; the waiting side is replaying it and sends
        // nothing.
        if (Throwing)
            StartCoroutine(Send(_genString + "&k=" + GetSecretCode(_genString,ID_2.ToString(),_sendMessages)));
    }
    /// <summary>
    /// Проверка выпавших кубиков на выпадение 1у, 5и, 3и и более пар - если выпало, то
    /// функция возвращает = true
    /// </summary>
    /// <returns>Если выпали 1а, 5ть, 3и и более пар</returns>
    private bool IsLucky()
    {
        // Returns true as soon as any group shows a 1 or a 5, or three or more of a kind.
        // Otherwise it counts pairs. For example, 2,2,3,3,4,4 gives 3 pairs and scores, while
        // 2,2,3,3,4,6 gives 2 and is a bust. An empty desk returns false.
        List<Pair> _list = CubicsToPair(ThrowCubics);

        int _value = 0;
        for (int i = 0; i < _list.Count; i++)
        {
            if (_list[i].Number == 1 || _list[i].Number == 5)
                return true;
            else if (_list[i].Cubics.Count >= 3)
                return true;
            else
                _value += _list[i].Cubics.Count / 2;
        }
        if (_value == 3)
            return true;
        return false;
    }
    /// <summary>
    /// Создание пар кубиков в динамический список
    /// </summary>
    /// <param name="_list">список кубиков</param>
    /// <returns>список пар</returns>
    private List<Pair> CubicsToPair(List<CubicController> _list)
    {
        // Groups dice by face value in order of first appearance; despite its name, each Pair
        // holds every die of that value, from one to six. For example, 3,1,3,3 gives [3:3 dice,
        // 1:1 die].
        List<Pair> _pairList = new List<Pair>();
        // An empty input returns an empty list, which CheckScore reads as zero groups.
        if (_list.Count == 0)
            return _pairList;
        for (int i = 0; i < _list.Count; i++)
        {
            int _index = -1;
            for (int j = 0; j < _pairList.Count; j++)
            {
                if (_pairList[j].Number == _list[i].Number)
                {
                    _index = j;
                    break;
                }
            }
            if (_index < 0)
            {
                Pair _newPair = new Pair();
                _newPair.Number = _list[i].Number;
                _newPair.Cubics = new List<CubicController>();
                _newPair.Cubics.Add(_list[i]);
                _pairList.Add(_newPair);
            }
            else
            {
                _pairList[_index].Cubics.Add(_list[i]);
            }
        }
        return _pairList;
    }
    #endregion
    #region Start Parameters
    /// <summary>
    /// Вызывается когда меняется состояние на SETUP
    /// Начальная настройка параметров
    /// </summary>
    private void SetupParameters()
    {
        // Called once from Update when WorkState is SETUP. It resets the turn counters, hooks the
        // timers, fetches the opponent's profile and, for the first player, announces the start
        // and throws at once.
        FirstTime = true;
        ShowThrowButton = true;
        _add = false;
        AddingTable.SetActiveRecursively(false);
        CubicsUsingOnMinilevel = 0;
        CurrentMinilevel = 0;
        CurrentComboLine = 0;
        // Сброс количества слетаний фарклов
        Loh1 = 0;

        // По умолчанию типа нет комбинации, которую можно просчитать
        CurrentCollectCombination = CombinationType.COUNT;

        // Placing the Loh and Adding clips on higher layers lets them play over Cup without being
        // cut off by it.
        _globalAnimation["Loh"].layer = 10;
        _globalAnimation["Adding"].layer = 11;

        // Скрытие ореола
        Halo.HideHalo();

        // Кнопка сохранить не доступна
        SaveButton.controlIsEnabled = false;

        int i = 0;

        for (i = 0; i < 3; i++)
        {
            // GetInt returns 0 for keys never saved, so three entries are always appended.
            HighScore.Add(PlayerPrefs.GetInt("HighScore_" + i));
        }


        if (Controllers.PLController != null)
            Controllers.PLController.Visible = false;

        // A counter of -1 leaves the counter off the hash input, so this signature stays the same
        // for the whole match.
        _code = GetSecretCode(null, ID_1.ToString(), -1);
        Messages.Clear();

        // Both timers share the same MaxCount.
        if (_ReaquestScore == 5000)
            TimerRight.MaxCount = TimerLeft.MaxCount = 10;
        else
            TimerLeft.MaxCount = TimerRight.MaxCount = 30;

        // These two requests run alongside the game; whenever either finishes, it fills
        // Player2Name or the opponent's rating and wins.
        StartCoroutine(GetPlayer2Settings());
        StartCoroutine(GetPlayer2RatingWins());

        if (!Throwing)
        {
            ThrowButton.controlIsEnabled = false;
            StartCoroutine(GetCubics());

            ScoreTable1.List.ClearList(true);
            ScoreTable1.Minilevel = -1;
            ScoreTable2.Minilevel = 0;
            ScoreTable2.AddScoreLine(0);

            TimerRight.ShowTimer(true);
            TimerLeft.HideTimer(true);
        }
        else
        {
            // First player: sends the "5" start message that releases the other side's wait, then
            // throws immediately. _wait is already false, so StartThrow proceeds.
            ScoreTable1.Minilevel = 0;
            ScoreTable1.AddScoreLine(0);
            ScoreTable2.List.ClearList(true);
            ScoreTable2.Minilevel = -1;

            TimerLeft.ShowTimer(true);
            TimerRight.HideTimer(true);

            string _m = "5," + UnityEngine.Random.Range(0, 1000000);
            StartCoroutine(Send(_m + "&k=" + GetSecretCode(_m, ID_2.ToString(), _sendMessages)));
            
            StartThrow();   
        }


        // TimerLeft's OnEndCount is a turn timeout handled by OnTimerEnd; TimerRight's OnEndGame
        // opens the left-game window through OnEnd.
        TimerLeft.OnEndCount = OnTimerEnd;

        TimerRight.OnEndGame = OnEnd;
    }
    #endregion
    #region Working
    /// <summary>
    /// Обработка данных вовремя броска, (подсветка и захват кубиков)
    /// </summary>
    private void UpdateThrowing()
    {
        // Runs each frame of the local turn. It highlights the die under the mouse and, on click,
        // moves it between the desk and the current combo line. Each move is sent as message "1"
        // or "2", followed by a re-sort and a rescore.
        Transform _obj = null;
        RaycastHit hit;
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        // The ray reaches 50 units, and only objects tagged "Cubic" count, so dice locked on
        // earlier combo lines are ignored.
        if (Physics.Raycast(ray, out hit, 50))
        {
            if (hit.transform.tag == "Cubic")
            {
                _obj = hit.transform;
                ActiveCubic = hit.transform.GetComponent<CubicController>();
            }
        }
        if (_obj != null)
        {
            // The halo follows the hovered die at a z of -0.01. ShowHalo receives false for dice
            // already on the combo line.
            Halo.transform.position = new Vector3(_obj.position.x, _obj.position.y, -0.01f);

            if (Halo.Activation == 0)
                Halo.ShowHalo(!ActiveCubic.IsOnComboLine);
        }
        else
        {
            if (Halo.Activation != 0)
                Halo.HideHalo();
            ActiveCubic = null;
        }

        // если кликнули по новому кубику, перемещаем его на линию комбинаций
        // если кликнули по использованному кубику с линии комбинаций, переносим его на место бросков
        if (Input.GetMouseButtonDown(0) && ActiveCubic)
        {
            if (!ActiveCubic.IsOnComboLine)
            {
                // Desk to combo line: message "1" carries the die's desk place, which the receiver
                // uses to find the same die.
                PointsOnComboLine[CurrentComboLine].Cubics.Add(ActiveCubic);
                ActiveCubic.IsOnComboLine = true;
                ActiveCubic.SetState(1);

                // The signature covers the message text and the current counter; Send then uses
                // that same counter as t.
                string _m = "1," + ActiveCubic.PanelPlace;
                StartCoroutine(Send(_m + "&k=" + GetSecretCode(_m, ID_2.ToString(), _sendMessages)));

                ThrowCubics.Remove(ActiveCubic);
                CubicsUsingOnMinilevel++;

                ActiveCubic = null;
            }
            else
            {
                // Combo line to desk: message "2" carries ComboLinePlace, the die's index in the
                // sorted line. The receiver indexes its own line with it, so both sides must sort
                // the line identically.
                ThrowCubics.Add(ActiveCubic);
                ActiveCubic.transform.position = PointsOnDesk[ActiveCubic.PanelPlace].transform.position;
                ActiveCubic.transform.parent = PointsOnDesk[ActiveCubic.PanelPlace].transform;
                ActiveCubic.IsOnComboLine = false;
                ActiveCubic.SetState(0);

                string _m = "2," + ActiveCubic.ComboLinePlace;
                StartCoroutine(Send(_m + "&k=" + GetSecretCode(_m, ID_2.ToString(), _sendMessages)));

                PointsOnComboLine[CurrentComboLine].Cubics.Remove(ActiveCubic);

                CubicsUsingOnMinilevel--;
                ActiveCubic = null;
            }

            // Refresh re-sorts and re-indexes the line before CheckScore reads it; the bracket
            // positions depend on that order.
            Refresh();
            // Проверка результата
            CheckScore();
            // Проигрывание звука
            Controllers.soundController.PlaySound((int)Sounds.ON_FRY_PAN);
        }
    }
    
    /// <summary>
    /// Обработка данных вовремя ожидания хода по сети
    /// </summary>
    private void UpdateWaitThrowing()
    {
        // Handles only the head of the queue each frame; a handler removes the entry once applied.
        // While _wait is set, Update does not call this method, so moves stay queued.
        if (Messages.Count != 0)
        {
            Debug.Log("Выполнить сообщение: " + Messages[0]+">> Количество :" + Messages.Count);
            // Format is code,arg[,arg...]. Code 0 carries type_place pairs; codes 1 and 2 carry
            // one index; codes 3, 4 and 5 carry a random number that is ignored.
            string[] _a = Messages[0].Split(',');

            switch (_a[0])
            {
                // Opponent threw: "0,2_4,0_1" yields types [2,0] and places [4,1]. StartThrow then
                // rebuilds those dice instead of rolling.
                case "0":
                    // Прибавляем таймер перед началом своего хода
                    TimerRight.ResetTimer();
                    // Первое сообщение , бросок кубиков
                    ManuallyGenerated.Clear();
                    ManuallyPlaces.Clear();
                    for (int i = 1; i < _a.Length; i++)
                    {
                        string[] _b = _a[i].Split('_');
                        ManuallyGenerated.Add(Convert.ToInt32(_b[0]));
                        ManuallyPlaces.Add(Convert.ToInt32(_b[1]));
                    }

                    StartThrow();
                    Messages.RemoveAt(0);
                    break;
                case "1":
                    // Попытка резервирования кубика
                    if (!_wait)
                    {
                        // The die is found as a child of the desk point named in the message,
                        // which EndThrow set up by parenting.
                        ActiveCubic = PointsOnDesk[Convert.ToInt32(_a[1])].GetComponentInChildren<CubicController>();
                        PointsOnComboLine[CurrentComboLine].Cubics.Add(ActiveCubic);
                        ActiveCubic.IsOnComboLine = true;
                        ActiveCubic.SetState(1);

                        ThrowCubics.Remove(ActiveCubic);
                        CubicsUsingOnMinilevel++;
                        ActiveCubic = null;
                        Messages.RemoveAt(0);

                        Refresh();
                        CheckScore();
                        Controllers.soundController.PlaySound((int)Sounds.ON_FRY_PAN);
                    }
                    break;
                case "2":
                    // Передвигание в линию бросков
                    if (!_wait)
                    {
                        // The argument is an index into the receiver's sorted combo line, which
                        // matches the sender's because both sort with the same rule.
                        ActiveCubic = PointsOnComboLine[CurrentComboLine].Cubics[Convert.ToInt32(_a[1])];
                        ThrowCubics.Add(ActiveCubic);
                        ActiveCubic.transform.position = PointsOnDesk[ActiveCubic.PanelPlace].transform.position;
                        ActiveCubic.transform.parent = PointsOnDesk[ActiveCubic.PanelPlace].transform;
                        ActiveCubic.IsOnComboLine = false;
                        ActiveCubic.SetState(0);

                        PointsOnComboLine[CurrentComboLine].Cubics.Remove(ActiveCubic);

                        CubicsUsingOnMinilevel--;
                        ActiveCubic = null;
                        Messages.RemoveAt(0);

                        Refresh();
                        CheckScore();
                        Controllers.soundController.PlaySound((int)Sounds.ON_FRY_PAN);
                    }
                    break;
                // Opponent saved: Save runs its not-Throwing branch, which ends the match if they
                // reached the target or hands the turn over.
                case "3":
                    // противник закончил свой бросок и сохранил результат
                    Loh2 = 0;
                    Save();
                    Messages.RemoveAt(0);
                    break;
                // Sent by the opponent's OnTimerEnd when their turn timed out. The same
                // triple-bust penalty applies, the board is cleared and the turn passes to the
                // local player.
                case "4":
                    Loh2++;
                    if (Loh2 == 3)
                    {
                        ScoreTable2.ScoreLines[ScoreTable2.Minilevel].GuaranteedScoreArray[ScoreTable2.ScoreLines[ScoreTable2.Minilevel].CurrentAddingMinilevel] += -1000;
                        Loh2 = 0;
                    }
                    // Фаркл у противника
                    Debug.Log("Фаркл у противника"); 
                    ManuallyGenerated.Clear();
                    ManuallyPlaces.Clear();
                    ScoreTable2.SetLohScore();
                    TimerLeft.ShowTimer(true);
                    TimerRight.HideTimer(true);
                    Reset();

                    foreach (BracketController item in Brackets)
                    {
                        Destroy(item.gameObject);
                    }
                    Brackets.Clear();
                    ActiveCubicsPair.Clear();

					// Throwing is still false here, so this only resets both tables' combo scores.
					SaveCurrentMinilevel();
                    ScoreTable1.AddScoreLine(ScoreTable1.Minilevel + 1);
                    // The turn flips to the local player; _wait stays set, so input resumes only
                    // after LohThrow, AddingThrow or a "5" message clears it.
                    Throwing = !Throwing;
                    ThrowButton.controlIsEnabled = true;

                    _globalAnimation.Play("Loh");
                    Messages.RemoveAt(0);
                    _wait = true;
                    break;
            }
        }
    }
    #endregion
    #region Unity
    /// <summary>
    /// Таблица событий
    /// </summary>
    void Update()
    {
        switch (WorkState)
        {
            // настройка вначале
            case States.SETUP:
                // Runs setup on the first frame after StartMultiplayerGame and moves on.
                SetupParameters();
                WorkState = States.WORK;
                break;
            case States.WORK:
                // подождать свои кубики
                if (_wait)
                {
                    // While waiting, only a "5" head is consumed, which also hides the waiting
                    // screen. Any other head stays in place.
                    if (Messages.Count != 0)
                    {
                        Debug.Log("Пришло сообщение о начале игры");
                        Debug.Log(Messages[0]);
                        string[] _s = Messages[0].Split(',');
                        if (_s[0] == "5")
                        {
                            _wait = false;
                            Controllers.director.HideWaitingScreen(false,false);
                            Messages.RemoveAt(0);
                        }
                    }
                    
                }
                else if (Throwing)
                {
                    // Local turn: mouse picking and scoring.
                    UpdateThrowing();
                }
                else
                {
                    // Opponent's turn: replay their queued moves one per frame.
                    UpdateWaitThrowing();
                }
                break;
        }
    }
    #endregion
    #region Control
    /// <summary>
    /// Функция сортировки для отображения кубиков
    /// </summary>
    private int Sort(CubicController _a, CubicController _b)
    {
        // Orders by face value, then by generation order. For example, (5, gen 0) against (3, gen
        // 4) clamps 2 to 1 and comes after; equal values compare their generation indices.
        int _n = Mathf.Clamp(_a.Number - _b.Number, -1, 1);
        if (_n == 0)
            _n = Mathf.Clamp(_a.GeneredNumber - _b.GeneredNumber, -1, 1);
        return _n;
    }

    /// <summary>
    /// Обновление позиций кубиков
    /// </summary>
    public void Refresh()
    {
        // Places dice on the current combo line into its slots in sorted order and records each
        // die's slot in ComboLinePlace, which "2" messages refer to.
        ComboLinePoints _comboLinePoints = PointsOnComboLine[CurrentComboLine];

        _comboLinePoints.Cubics.Sort(Sort);
        for (int i = 0; i < _comboLinePoints.Cubics.Count; i++)
        {
            _comboLinePoints.Cubics[i].transform.position = _comboLinePoints.Points[i].transform.position;
            _comboLinePoints.Cubics[i].transform.parent = _comboLinePoints.Points[i].transform;
            _comboLinePoints.Cubics[i].ComboLinePlace = i;
        }
    }

    /// <summary>
    /// Проверка на наличие комбинации и прибавление значения
    /// </summary>
    public void CheckScore()
    {
        // Rescores the current combo line from scratch. It drops old brackets, groups the dice by
        // value and picks scoring by the number of distinct values, then updates the active table
        // and buttons. It may also open the hot-dice adding table.
        ComboLinePoints _comboLinePoints = PointsOnComboLine[CurrentComboLine];
        // Удаление бирок
        foreach (BracketController item in Brackets)
        {
            Destroy(item.gameObject);
        }
        Brackets.Clear();
        ActiveCubicsPair.Clear();

        // Получение пар кубиков
        ActiveCubicsPair = CubicsToPair(_comboLinePoints.Cubics);
        // Three pairs and straights do not add to this sum: three pairs adds 750 here directly,
        // while a straight goes straight to the guaranteed score.
        int _score = 0;

        // Starts as true; GetCubicScore clears it for any group that does not score.
        ShowThrowButton = true;
        switch (ActiveCubicsPair.Count)
        {
            // An empty line has nothing to keep, so a rethrow is not allowed.
            case 0:
                ShowThrowButton = false;
                break;
            case 1:
            case 2:
            case 4:
            case 5:
                for (int i = 0; i < ActiveCubicsPair.Count; i++)
                {
                    _score += GetCubicScore(ActiveCubicsPair[i]);
                }
                break;
            // With exactly three distinct values, three pairs such as 2,2,4,4,6,6 score 750
            // whatever the values. A mix like 1,1,1,5,5,3 has only 2 pairs and falls back to
            // per-group scoring.
            case 3:
                int _digitCount = 0;
                for (int i = 0; i < ActiveCubicsPair.Count; i++)
                {
                    // учитываются только пары и более
                    if (ActiveCubicsPair[i].Cubics.Count >= 2)
                        _digitCount += ActiveCubicsPair[i].Cubics.Count / 2;
                }
                if (_digitCount == 3)
                {
                    _score += 750;

                    foreach (CubicController item in ActiveCubicsPair[0].Cubics)
                        item.SetState(1);
                    foreach (CubicController item in ActiveCubicsPair[1].Cubics)
                        item.SetState(1);
                    foreach (CubicController item in ActiveCubicsPair[2].Cubics)
                        item.SetState(1);

                    CurrentCollectCombination = CombinationType.TREE_PAIR;
                    // The bracket centres over the middle pair, which is the middle value thanks
                    // to the sorted line.
                    Vector3 _v = ActiveCubicsPair[1].Cubics[0].transform.position + ActiveCubicsPair[1].Cubics[1].transform.position;
                    _v /= 2;
                    CreateBraket(BracketType.SIX_CUBICS, _v + new Vector3(0, 3.5f, 0), "750");
                }
                else
                {
                    for (int i = 0; i < ActiveCubicsPair.Count; i++)
                    {
                        _score += GetCubicScore(ActiveCubicsPair[i]);
                    }
                }

                break;
            // Six distinct values form a straight: 1000 goes straight into the guaranteed score,
            // and the line score stays 0.
            case 6:
                if (Throwing)
                {
                    ScoreTable1.ScoreLines[ScoreTable1.Minilevel].GuaranteedScoreArray[ScoreTable1.ScoreLines[ScoreTable1.Minilevel].CurrentAddingMinilevel] += 1000;
                }
                else
                {
                    ScoreTable2.ScoreLines[ScoreTable2.Minilevel].GuaranteedScoreArray[ScoreTable2.ScoreLines[ScoreTable2.Minilevel].CurrentAddingMinilevel] += 1000;
                }
                ShowThrowButton = true;
                for (int i = 0; i < ActiveCubicsPair.Count; i++)
                {
                    foreach (CubicController item in ActiveCubicsPair[i].Cubics)
                        item.SetState(1);
                }
                // Groups keep the sorted order, so groups 2 and 3 are the values 3 and 4, and the
                // bracket sits at the centre of the line.
                Vector3 _p = ActiveCubicsPair[2].Cubics[0].transform.position + ActiveCubicsPair[3].Cubics[0].transform.position;
                _p /= 2;
                CreateBraket(BracketType.SIX_CUBICS, _p + new Vector3(0, 3.5f, 0), "1000");
                break;
        }
        // Прибавляем имеющиеся комбинации к  результату

        if (Throwing)
        {
            ScoreTable1.ComboLineScore[CurrentComboLine] = _score;
            ScoreTable1.RefreshScore();
            // Rethrow is allowed only when every die on the line scores.
            ThrowButton.controlIsEnabled = ShowThrowButton;

            // Saving needs the current line plus the guaranteed score to reach 300; for example,
            // 200 plus 100 enables it, 200 plus 50 does not.
            if (ScoreTable1.ScoreLines[CurrentMinilevel].ScoreMiniLevel + ScoreTable1.ScoreLines[CurrentMinilevel].ScoreGuaranteed >= 300 && ShowThrowButton)
            {
                SaveButton.controlIsEnabled = true;
            }
            else
            {
                SaveButton.controlIsEnabled = false;
            }
            
        }
        else
        {
            // On the waiting side this only mirrors the score; its buttons stay as they are.
            ScoreTable2.ComboLineScore[CurrentComboLine] = _score;
            ScoreTable2.RefreshScore();
        }

        // Если количество кубиков равно 6и и нет лишних кубиков 
        // в линии кубиков не задействованных в комбинации
        if (ShowThrowButton && CubicsUsingOnMinilevel == 6)
        {
            // Hot dice: all six used and all scoring. The throw is paused with _wait and the
            // adding table is shown; the line's dice are untagged so they cannot be pulled back.
            _wait = true;
            ThrowButton.controlIsEnabled = false;
            SaveButton.controlIsEnabled = false;
            _globalAnimation.Play("Adding");

            Controllers.soundController.PlaySound((int)Sounds.ON_ADDING_SHOW);

            AddingTable.SetActiveRecursively(true);
            foreach (CubicController item in PointsOnComboLine[CurrentComboLine].Cubics)
                item.transform.tag = "Untagged";
        }
    }
    /// <summary>
    /// Continue choice from the adding table after hot dice. It marks the adding throw on the
    /// active table and clears _wait, and _add makes the next StartThrow reset the board and throw
    /// six fresh dice.
    /// </summary>
    public void AddingThrow()
    {
        if (Throwing)
        {
            ThrowButton.controlIsEnabled = true;
            SaveButton.controlIsEnabled = true;
            ScoreTable1.SetAddingThrow();
        }
        else
        {
            ScoreTable2.SetAddingThrow();
        }
        _wait = false;
        _add = true;
    }
    /// <summary>
    /// Clears the board after a bust and re-enables input and message replay by clearing _wait.
    /// </summary>
    public void LohThrow()
    {
        Reset();
        _wait = false;
    }
    #endregion
    #region Analyse
    /// <summary>
    /// Подсчет очков для текущей пары кубиков
    /// </summary>
    /// <param name="_pair">пара</param>
    /// <returns>очки</returns>
    private int GetCubicScore(Pair _pair)
    {
        // Scores one value group and, as side effects, creates its brackets, sets die states and
        // may clear ShowThrowButton.
        int _r = 0;
        if (_pair.Number == 1)
        {
            if (_pair.Cubics.Count >= 3)
            {
                // Three 1s score 1000 and each extra 1 adds 1000: four 1s give 2000, six give
                // 4000.
                _r += 1000 + 1000 * (_pair.Cubics.Count - 3);

                // One three-die bracket sits above the middle of the first three dice, plus a
                // single bracket for each extra die.
                CreateBraket(BracketType.THREE_CUBICS, _pair.Cubics[1].transform.position + new Vector3(0,3.5f,0), "1000");
                for (int i = 3; i < _pair.Cubics.Count; i++)
                {
                    CreateBraket(BracketType.ONE_CUBIC, _pair.Cubics[i].transform.position + new Vector3(0, 3.5f, 0), "1000");
                }
            }
            else
            {
                // One or two 1s score 100 each.
                _r += 100 * _pair.Cubics.Count;

                for (int i = 0; i < _pair.Cubics.Count; i++)
                {
                    CreateBraket(BracketType.ONE_CUBIC, _pair.Cubics[i].transform.position + new Vector3(0, 3.5f, 0), "100");
                }
            }
            foreach (CubicController item in _pair.Cubics)
                item.SetState(1);
        }
        else if (_pair.Number == 5)
        {
            if (_pair.Cubics.Count >= 3)
            {
                // Three 5s score 500 and each extra adds 500; one or two 5s score 50 each.
                _r += 500 + 500 * (_pair.Cubics.Count - 3);
                CreateBraket(BracketType.THREE_CUBICS, _pair.Cubics[1].transform.position + new Vector3(0, 3.5f, 0), "500");
                for (int i = 3; i < _pair.Cubics.Count; i++)
                {
                    CreateBraket(BracketType.ONE_CUBIC, _pair.Cubics[i].transform.position + new Vector3(0, 3.5f, 0), "500");
                }
            }
            else
            {
                _r += 50 * _pair.Cubics.Count;
                for (int i = 0; i < _pair.Cubics.Count; i++)
                {
                    CreateBraket(BracketType.ONE_CUBIC, _pair.Cubics[i].transform.position + new Vector3(0, 3.5f, 0), "50");
                }
            }
            foreach (CubicController item in _pair.Cubics)
                item.SetState(1);
        }
        else if (_pair.Cubics.Count >= 3)
        {
            // Other values: three of a kind scores 100 times the value and each extra die adds the
            // same again; four 4s give 400 + 400 = 800.
            _r += 100 * _pair.Number + 100 * _pair.Number * (_pair.Cubics.Count - 3);
            CreateBraket(BracketType.THREE_CUBICS, _pair.Cubics[1].transform.position + new Vector3(0, 3.5f, 0), (100 * _pair.Number).ToString());
            for (int i = 3; i < _pair.Cubics.Count; i++)
            {
                CreateBraket(BracketType.ONE_CUBIC, _pair.Cubics[i].transform.position + new Vector3(0, 3.5f, 0), (100 * _pair.Number).ToString());
            }
            foreach (CubicController item in _pair.Cubics)
                item.SetState(1);
        }
        else
        {
            // One or two of a value other than 1 or 5 do not score: marked "?" with state 2, and a
            // rethrow is blocked.
            ShowThrowButton = false;
            for (int i = 0; i < _pair.Cubics.Count; i++)
            {
                CreateBraket(BracketType.ONE_CUBIC, _pair.Cubics[i].transform.position + new Vector3(0, 3.5f, 0), "?");
            }
            foreach (CubicController item in _pair.Cubics)
                item.SetState(2);
        }
        // Group size alone sets the combination type; a later group overwrites an earlier one.
        switch (_pair.Cubics.Count)
        {
            case 4:
                CurrentCollectCombination = CombinationType.FOUR;
                break;
            case 5:
                CurrentCollectCombination = CombinationType.FIVE;
                break;
            case 6:
                CurrentCollectCombination = CombinationType.SIX;
                break;
        }
        return _r;
    }

    /// <summary>
    /// Создание бирки на норму
    /// </summary>
    /// <param name="_type">тип бирки</param>
    /// <param name="_position">позиция</param>
    /// <param name="_text">текст</param>
    private void CreateBraket(BracketType _type, Vector3 _position, string _text)
    {
        // Every bracket is tracked in Brackets so that each cleanup path can destroy it.
        BracketController _br = ((GameObject)Instantiate(BracketSource)).GetComponent<BracketController>();
        _br.SetBraket(_type, _text);
        _br.transform.position = _position;
        Brackets.Add(_br);
    }
    #endregion

    #region Multiplayer
    /// <summary>
    /// Prepares the match: switching to SETUP makes the next Update run SetupParameters. The second
    /// player starts with _wait set until the "5" message arrives.
    /// </summary>
    public void StartMultiplayerGame(string _uid, string _pageAvatar, int _chipsCount, bool _first, int _score, int _chips)
    {
        Debug.Log("Start Desk");
        WorkState = States.SETUP;

        Debug.Log("Запуск мультиплеера на ид " + _uid);
        _ReaquestScore = _score;
        _WinnerChips = _chips;

        Throwing = _first;
        _sendMessages = 0;
        _wait = !(Throwing);


        ID_1 = Controllers.PLController.Me.uid;
        // Convert.ToInt64 throws a FormatException on a non-numeric uid.
        ID_2 = Convert.ToInt64(_uid);
        // With a stake of 100 the pot reads 200.
        Bet.Text = (_chips * 2) + "";

        Player1.SetData(Controllers.PLController.Me.Avatar,Controllers.PLController.Me.ChipsCount);

        // The opponent's chips are shown after their stake is deducted: 500 chips with a stake of
        // 100 shows 400.
        StartCoroutine(SetRivelAvatar(_pageAvatar, _chipsCount - _chips));
    }
    /// <summary>
    /// Downloads the opponent's avatar and falls back to NoAvatar on any error. The chip count is
    /// applied either way.
    /// </summary>
    public IEnumerator SetRivelAvatar(string _str,int _chips)
    {
        WWW _page = new WWW(_str);
        yield return _page;
        if (string.IsNullOrEmpty(_page.error))
        {
            Player2.SetData(_page.texture,_chips);
        }
        else
        {
            Player2.SetData(NoAvatar, _chips);
        }
    }
    #endregion


    #region AutoCheat

    /// <summary>
    /// Returns the lowercase hex MD5 of Controllers.Secret, the id, the message and, when time is 0
    /// or more, the counter. Send calls use ID_2 with the outgoing counter; the polling code uses
    /// ID_1 with no counter.
    /// </summary>
    string GetSecretCode(string _message,string _id,int _time)
    {
        MD5 md5Hash = MD5.Create();
        string _str = Controllers.Secret + _id + _message;
        if (_time >= 0)
            _str += _time;
        md5Hash.ComputeHash(Encoding.UTF8.GetBytes(_str));     

        // Create a new Stringbuilder to collect the bytes
        // and create a string.
        StringBuilder sBuilder = new StringBuilder();

        // Loop through each byte of the hashed data 
        // and format each one as a hexadecimal string.
        for (int i = 0; i < md5Hash.Hash.Length; i++)
        {
            // Each of the 16 hash bytes becomes two hex digits, so the result always has 32
            // characters.
            sBuilder.Append(md5Hash.Hash[i].ToString("X2"));
        }

        // Return the hexadecimal string.
        return sBuilder.ToString().ToLower();
    }
   
    #endregion

    #region Timer
    /// <summary>
    /// Turn timeout on the local side. It counts as a bust with the same triple penalty, passes the
    /// turn and sends "4" so the opponent handles the swap in UpdateWaitThrowing.
    /// </summary>
    private void OnTimerEnd()
    {
        // Ignored if the turn has already passed to the opponent.
        if (!Throwing)
            return;
        _globalAnimation.Play("Loh");
        Loh1++;
        if (Loh1 == 3)
        {
            // Indexes the score line by CurrentMinilevel.
            ScoreTable1.ScoreLines[CurrentMinilevel].GuaranteedScoreArray[ScoreTable1.ScoreLines[CurrentMinilevel].CurrentAddingMinilevel] += -1000;
            Loh1 = 0;
        }

        Debug.Log("Вышло время.");

        ScoreTable1.SetLohScore();
        // Удаление активных пар
        foreach (BracketController item in Brackets)
        {
            Destroy(item.gameObject);
        }
        Brackets.Clear();
        ActiveCubicsPair.Clear();

        // Runs before the flip so that its Throwing branch clears the board and advances
        // CurrentMinilevel.
        SaveCurrentMinilevel();

        ScoreTable2.AddScoreLine(ScoreTable2.Minilevel + 1);
        SaveButton.controlIsEnabled = false;
        ThrowButton.controlIsEnabled = false;
        Throwing = !Throwing; 

        TimerLeft.HideTimer(true);
        TimerRight.ShowTimer(true);

        string _m = "4," + UnityEngine.Random.Range(0, 1000000);
        StartCoroutine(Send(_m + "&k=" + GetSecretCode(_m, ID_2.ToString(), _sendMessages)));
        // Polling starts after the flip so that its loop runs.
        StartCoroutine(GetCubics());
    }

    /// <summary>
    /// Game-time limit: both timers are hidden and the left-game window opens; this object is not
    /// destroyed here.
    /// </summary>
    private void OnEnd()
    {
        TimerLeft.HideTimer(true);
        TimerRight.HideTimer(true);

        Instantiate(LeftGameWindow);
    }
    #endregion

    #region End Game
    /// <summary>
    /// Ends the match: stops every pending request, poll and timer routine, settles chips and
    /// rating for the win or loss, then opens the end window and destroys this desk.
    /// </summary>
    public void CreateGameoverWindow(bool _win)
    {
        Controllers.director.HideWaitingScreen(false,false);
        // Stops the polling loop and any pending sends on this behaviour; the timers' own
        // coroutines are stopped separately.
        StopAllCoroutines();
        TimerLeft.StopAllCoroutines();
        TimerRight.StopAllCoroutines();

        if (_win)
        {
            // Win: the pot goes to the local player and both ratings are sent through the
            // director; the opponent's rating is lowered locally first.
            Player2Rating--;

            Controllers.director.UpdateChips(_WinnerChips * 2, null);
            Controllers.director.UpdateRaiting(Controllers.PLController.Me.uid,true, 0,0);
            Controllers.director.UpdateRaiting(ID_2, false, Player2Rating, Player2Wins);
            Controllers.soundController.PlaySound((int)Sounds.ON_GAME_OVER);
        }
        else
        {
            // Loss: the changes to the opponent's pot, rating and wins and to the local rating are
            // applied only to the values shown in the end window.
            Player2.ChipsCount += _WinnerChips * 2;
            Player2Rating++;
            Player2Wins++;
            Controllers.PLController.Me.Raiting--;

            Controllers.soundController.PlaySound((int)Sounds.ON_GAME_OVER_BAD);
        }

        // Показать результат
        Debug.Log(ScoreTable1.Score + " ___ " +ScoreTable2.Score);
        MultiplayerEndController _mp = ((GameObject)Instantiate(MultiplayerEnd)).GetComponent<MultiplayerEndController>();
        _mp.Player1.SetData(Controllers.PLController.Me.Avatar,Controllers.PLController.Me.ChipsCount);
        _mp.Player1.SetMultiData(Controllers.PLController.Me.first_name, ScoreTable1.Score, Controllers.PLController.Me.TotalWins, Controllers.PLController.Me.Raiting);
        _mp.Player2.SetData(Player2.Avatar, Player2.ChipsCount);
        _mp.Player2.SetMultiData(Player2Name, ScoreTable2.Score, Player2Wins, Player2Rating);

        _mp.Init(_win);
        // The desk is destroyed right after this, so Continue only restores the main menu.
        _mp.OnContinue = ContinueMultiplayer;
        Destroy(gameObject);
    }
    /// <summary>
    /// Asks the Graph API for the opponent's first name with the stored access token; on any error
    /// or empty result Player2Name stays unchanged.
    /// </summary>
    private IEnumerator GetPlayer2Settings()
    {
        WWW _page = new WWW("https://graph.facebook.com/fql?q=SELECT+first_name+FROM+user+WHERE+uid=" + ID_2 + "&access_token=" + FB_Controller.Access_Token);
        yield return _page;
        Debug.Log(_page.text);
        if (string.IsNullOrEmpty(_page.error))
        {
            FBFriendList _player2 = JsonMapper.ToObject<FBFriendList>(_page.text);

            if (_player2.error != null)
                yield break;
            if (_player2.data == null || _player2.data.Length == 0)
                yield break;

            Debug.Log("Имя противника: " + _player2.data[0].first_name);
            Player2Name = _player2.data[0].first_name;
        }
        else
        {
            Debug.Log("Ошибка получения имени.("+ _page.error + ")");
        }
    }
    /// <summary>
    /// Reads the opponent's rating and total wins from the game server's m=2 query, taking only the
    /// first entry of data.
    /// </summary>
    private IEnumerator GetPlayer2RatingWins()
    {
        WWW _page = new WWW(Controllers.ServerAddress+"farkle.php?m=2&uids=" + ID_2);
        yield return _page;
        Debug.Log(_page.text);
        if (string.IsNullOrEmpty(_page.error))
        {
            FBFriendList _player2 = JsonMapper.ToObject<FBFriendList>(_page.text);

            if (_player2.error != null)
                yield break;
            if (_player2.data == null)
                yield break;

            Player2Rating = _player2.data[0].Raiting;
            Player2Wins = _player2.data[0].TotalWins;
        }
        else
        {
            Debug.Log("Ошибка получения побед.(" + _page.error + ")");
        }
    }
    #endregion 
}
