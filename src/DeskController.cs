/*
 * Runs one dice table: it rolls up to six dice into seven desk slots, lets the player click dice
 * onto the current combination line, and scores that line as dice move. A throw starts in
 * StartThrow, which creates dice through CubicsGeneration and plays the "Cup" animation. EndThrow
 * then places the dice and unlocks clicks only if the throw can score. Update moves clicked dice
 * and calls Refresh and CheckScore, which set the score and which buttons are enabled. Save and
 * SaveCurrentMinilevel advance rounds, and EndGame picks an ending window by game type. A training
 * controller, when present, can force dice faces and places and block steps.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public delegate void DeskDelegate();
// Контроллер игрового стола
public class DeskController : MonoBehaviour {
	// Анимация
	private Animation _globalAnimation;
	// Ожидание броска кубика
	private bool _wait;
	// Тип игры
	public GameType typeOfGame = GameType.SINGLE;
	
	// Награда за выигрыш и набранные для него очки
	private int _ReaquestScore;
	/// <summary>
	/// Both values are -1 except in a chips game started with a target; Save ends the game early
	/// only when _ReaquestScore is above zero.
	/// </summary>
	private int _WinnerChips;
	
	// Только что добавили
	private bool _add = false;
	
	// Купил
	private bool _buy = false;
	
	/// <summary>
	/// Checked as a Unity object in conditions, so any live training object switches Save,
	/// StartThrow, EndThrow and CheckScore into step-driven behaviour.
	/// </summary>
	[HideInInspector]
	public TrainingController _training;
	
	// Игровые обьекты
	public GameObject AddingTable;
	public PlayerController Player1;
	public Texture NoAvatar;
	public HaloController Halo;
	public ScoreController ScoreTable;
	/// <summary>
	/// Counts throws that score nothing and is reset by Save. The third such throw takes 1000 from
	/// the guaranteed score and sets the counter back to zero.
	/// </summary>
	public int Loh = 0;
	// Кнопки
	public UIButton ThrowButton;
	public UIButton SaveButton;
	public GameObject BackButton;
	
	// Показыват ли кнопку выбрасывания кубиков
	[HideInInspector]
	public bool ShowThrowButton;
	
	// Префабы кубиков
	public List<CubicController> Cubics;
	// Объект скобки
	public GameObject BracketSource;
	// Список скобок
	[HideInInspector]
	public List<BracketController> Brackets;
	
	// Первый раз выпали кубики или нет
	[HideInInspector]
	public bool FirstTime;
	// Сколько кубиков нужно создавать
	[HideInInspector]
	public int CubicsNeedToGenerate = 0;
	// Сколько кубиков упавало в раунде
	[HideInInspector]
	public int CubicsUsingOnMinilevel = 0;
	// Минураунд
	[HideInInspector]
	public int CurrentMinilevel = 0;
	
	// Текущая строка комбинаций
	[HideInInspector]
	public int CurrentComboLine = 0;
	
	// Количество раундов
	[HideInInspector]
	public int RoundsCount;
	
	// Список брошенных кубиков
	[HideInInspector]
	public List<CubicController> ThrowCubics;
	
	// Вручную назначенные значения и позиции кубиков
	[HideInInspector]
	public List<int> ManuallyGenerated;
	/// <summary>
	/// Desk slot per die, matched by index to ManuallyGenerated; when empty, CubicsGeneration picks
	/// free slots at random.
	/// </summary>
	[HideInInspector]
	public List<int> ManuallyPlaces;
	
	// Собранная в этот раунд комбинация
	[HideInInspector]
	public CombinationType CurrentCollectCombination;
	
	// Кубик на который сейчас далеается наведение
	[HideInInspector]
	public CubicController ActiveCubic;
	
	// Текущие пары кубиков в комбинациях строках
	[HideInInspector]
	public List<Pair> ActiveCubicsPair;
	// Интерфейсние точки на столе, куда падают кубики.
	public List<GameObject> PointsOnDesk;
	// Список кубиков на строках комбинаций
	[HideInInspector]
	public List<ComboLinePoints> PointsOnComboLine;
	// Высшие очки игрока (записываются в playerprefs)
	[HideInInspector]
	public List<int> HighScore = new List<int>();
	// Префабы окон
	[HideInInspector]
	public GameObject ActiveWindow;
	/// <summary>
	/// Window prefabs are instantiated on demand; ActiveWindow holds the one currently open so
	/// callbacks can destroy it.
	/// </summary>
	[HideInInspector]
	public GameObject TrainingWindow;
	[HideInInspector]
	public GameObject GameOverWindow;
	[HideInInspector]
	public GameObject ChipsGameOverBadWindow;
	[HideInInspector]
	public GameObject ChipsGameOverGoodWindow;
	[HideInInspector]
	public GameObject GiveChipsWindow;
	[HideInInspector]
	public GameObject CollectCombinationWindow;
	[HideInInspector]
	public GameObject BuyRoundsWindow;
	[HideInInspector]
	public GameObject CombinationsWindow;


	/// <summary>
	/// Registers this table in the shared Controllers registry at load; OnDestroy clears it again.
	/// </summary>
	void Awake() {
		_globalAnimation = animation;
		Controllers.Desk = this;
	}
	
	/// <summary>
	/// Puts every round, line and button flag into its starting state before the first throw.
	/// </summary>
	void Start() {
		Debug.Log("Start Desk");
		
		FirstTime = true;
		ShowThrowButton = true;
		_wait = true;
		_add = false;
		_buy = false;
		AddingTable.SetActiveRecursively(false);
		CubicsUsingOnMinilevel = 0;
		CurrentMinilevel = 0;
		CurrentComboLine = 0;
		Loh = 0;
		RoundsCount = 10;
		CurrentCollectCombination = CombinationType.COUNT;
		Halo.HideHalo();
		SaveButton.controlIsEnabled = false;
		// PlayerPrefs.GetInt returns 0 for a key that is not yet stored, so on a first run the
		// table starts as three zeros.
		for (int i = 0; i < 3; ++i) {
			HighScore.Add(PlayerPrefs.GetInt("HighScore_" + i));
		}
		if (HighScore.Count == 0) {
			for (int i = 0; i < 3; ++i) {
				PlayerPrefs.SetInt("HighScore_" + i, 0);
				HighScore.Add(0);
			}
		}
		if (Controllers.PLController != null) {
			Controllers.PLController.Visible = true;
		}
		ScoreTable.AddScoreLine(0);
	}
	
	
	/// <summary>
	/// Skips entries that Unity already destroyed, which compare equal to null.
	/// </summary>
	void OnDestroy()
	{
		foreach (BracketController item in Brackets) {
			if (item!=null)
				Destroy(item.gameObject);
		}
		Brackets.Clear();
		Controllers.Desk = null;
	}
	
	// Конец игры
	private void EndGame() {
		// Leaving training removes the training object, brings back the back button and moves the
		// chips text to a fixed spot.
		if (_training) {
			Destroy(_training.gameObject);
			BackButton.SetActiveRecursively(true);
			Controllers.director.ChipsText.gameObject.transform.position = new Vector3(-34.1f, 27.7f, -1.6f);
		}
		int tempScore = 0;
		switch (typeOfGame) {
		// Continued chips games end with the ordinary game-over window and the local top-three
		// table.
		case GameType.ON_CHIPS_CONTINUE:
			ActiveWindow = (GameObject)Instantiate(GameOverWindow);
			GameOverController goController = ActiveWindow.GetComponent<GameOverController>();
			goController.OnPlayAgain = new GameCallback(PlayOnChipsGameAgain);
			goController.OnBackToLobby = new GameCallback(BackToLobby);
			tempScore = ScoreTable.Score;
			goController.ScoreText.Text = tempScore.ToString();
			// Inserts the score above the first entry it beats and drops the fourth. For example,
			// [500,300,100] with 400 stops at i=1, becomes [500,400,300,100], then [500,400,300].
			// Only first place is sent to the director, and a logged-in player also gets the
			// chips-gift window for 100 chips.
			for (int i = 0; i < 3; ++i) {
				if (HighScore[i] < tempScore) {
					Debug.Log("Набрал больше чем на " + (i + 1) + " месте ("
						+ HighScore[i] + "_-_" + tempScore);
					if (i == 0) {
						Controllers.director.UpdateScore(tempScore, null);
					}
					HighScore.Insert(i, tempScore);
					HighScore.RemoveAt(3);
					for (int j = 0; j < 3; ++j) {
						PlayerPrefs.SetInt("HighScore_" + j, HighScore[j]);
					}
					if (FB_Controller.IsLoggedIn) {
						GiveChipsController chhipsController = ((GameObject)Instantiate(GiveChipsWindow)).GetComponent<GiveChipsController>();
						chhipsController.Score = tempScore;
						chhipsController.Chips = 100;
					}
					break;
				}
			}
			for (int i = 0; i < 3; ++i) {
				goController.PlaceScores[i].Text = HighScore[i].ToString();
			}
			Controllers.soundController.PlaySound((int)Sounds.ON_GAME_OVER);
			break;
		// A single game offers to buy more rounds only once, and never in training; _buy stops a
		// second offer, so later endings go straight to No.
		case GameType.SINGLE:
			if (!_buy && !_training) {
				ActiveWindow = (GameObject)Instantiate(BuyRoundsWindow);
				BuyRoundsController buyRoundController = ActiveWindow.GetComponent<BuyRoundsController>();
				buyRoundController.OnBack = new GameCallback(No);
				buyRoundController.OnBuy = new GameCallbackInt(Buy);
				_buy = true;
			} else {
				No();
			}
			break;
		// A chips game is won when the total reached _ReaquestScore; the good window pays
		// _WinnerChips through the director and adds a Continue option.
		case GameType.ON_CHIPS:
			if (ScoreTable.Score >= _ReaquestScore) {
				Debug.Log("Конец игры");
				ActiveWindow = (GameObject)Instantiate(ChipsGameOverGoodWindow);
				ChipsGameOverController chipsController = ActiveWindow.GetComponent<ChipsGameOverController>();
				chipsController.OnPlayAgain = new GameCallback(PlayOnChipsGameAgain);
				chipsController.OnBackToLobby = new GameCallback(BackToLobby);
				chipsController.OnContinue = new GameCallback(Continue);
				chipsController.SetData(_WinnerChips, ScoreTable.Score, _ReaquestScore);
				Controllers.director.UpdateChips(_WinnerChips, null);
				Controllers.soundController.PlaySound((int)Sounds.ON_GAME_OVER);
			} else {
				Debug.Log("Вы не набрали нужное количество очков");
				ActiveWindow = (GameObject)Instantiate(ChipsGameOverBadWindow);
				ChipsGameOverController chipsController = ActiveWindow.GetComponent<ChipsGameOverController>();
				chipsController.OnPlayAgain = new GameCallback(PlayOnChipsGameAgain);
				chipsController.OnBackToLobby = new GameCallback(BackToLobby);
				Controllers.soundController.PlaySound((int)Sounds.ON_GAME_OVER_BAD);
			}
			break;
		}
	}
	
	/// <summary>
	/// Restarts a single game on the same table, resetting the same flags as Start and clearing the
	/// score table.
	/// </summary>
	public void PlaySingleGameAgain() {
		Controllers.soundController.PlaySound((int)Sounds.ON_BUTTON_CLICK);
		Destroy(ActiveWindow);
		Reset();
		FirstTime = true;
		ShowThrowButton = true;
		_wait = true;
		AddingTable.SetActiveRecursively(false);
		_add = false;
		_buy = false;
		CubicsUsingOnMinilevel = 0;
		CurrentMinilevel = 0;
		CurrentComboLine = 0;
		Loh = 0;
		RoundsCount = 10;
		Halo.HideHalo();
		SaveButton.controlIsEnabled = false;
		ThrowButton.controlIsEnabled = true;
		for (int i = 0; i < 3; ++i) {
			HighScore.Add(PlayerPrefs.GetInt("HighScore_" + i));
		}
		ScoreTable.Reset();
	}
	
	/// <summary>
	/// Shows the bet screen at the origin and destroys this table, whose OnDestroy then clears
	/// Controllers.Desk.
	/// </summary>
	public void PlayOnChipsGameAgain() {
		Controllers.soundController.PlaySound((int)Sounds.ON_BUTTON_CLICK);
		Controllers.setBetController.transform.position = Vector3.zero;
		Controllers.setBetController.Init();
		Destroy(ActiveWindow);
		Destroy(gameObject);
	}
	
	public void BackToLobby() {
		Controllers.soundController.PlaySound((int)Sounds.ON_BUTTON_CLICK);
		Controllers.mainMenuController.transform.position = Vector3.zero;
		Controllers.mainMenuController.Init();
		Destroy(ActiveWindow);
		Destroy(gameObject);
	}
	
	/// <summary>
	/// Switches to endless chips play. Setting the target to -1 stops Save from ending the game on
	/// score, and the saved round then moves on as usual.
	/// </summary>
	public void Continue() {
		Controllers.soundController.PlaySound((int)Sounds.ON_BUTTON_CLICK);
		Destroy(ActiveWindow);
		typeOfGame = GameType.ON_CHIPS_CONTINUE;
		_ReaquestScore = -1;
		_WinnerChips = -1;
		SaveCurrentMinilevel();
	}
	
	public void Buy(int _value) {
		RoundsCount += _value;
		Destroy(ActiveWindow);
		Reset();
		ScoreTable.AddScoreLine(CurrentMinilevel);
		ThrowButton.controlIsEnabled = true;
		SaveButton.controlIsEnabled = false;
		ShowThrowButton = true;
	}
	
	/// <summary>
	/// Ends a single game. It builds the top-three table like the continued chips ending, but Play
	/// Again restarts on this table.
	/// </summary>
	public void No() {
		Destroy(ActiveWindow);
		ActiveWindow = (GameObject)Instantiate(GameOverWindow);
		GameOverController goController = ActiveWindow.GetComponent<GameOverController>();
		goController.OnPlayAgain = new GameCallback(PlaySingleGameAgain);
		goController.OnBackToLobby = new GameCallback(BackToLobby);
		int tempScore = ScoreTable.Score;
		goController.ScoreText.Text = tempScore.ToString();
		for (int i = 0; i < 3; ++i) {
			if (HighScore[i] < tempScore) {
				Debug.Log("Набрал больше чем на " + (i + 1) + " месте ("
					+ HighScore[i] + "_-_" + tempScore);
				if (i == 0) {
					Controllers.director.UpdateScore(tempScore, null);
				}
				HighScore.Insert(i, tempScore);
				HighScore.RemoveAt(3);
				for (int j = 0; j < 3; ++j) {
					PlayerPrefs.SetInt("HighScore_" + j, HighScore[j]);
				}
				if (FB_Controller.IsLoggedIn) {
					GiveChipsController chhipsController = ((GameObject)Instantiate(GiveChipsWindow)).GetComponent<GiveChipsController>();
					chhipsController.Score = tempScore;
					chhipsController.Chips = 100;
				}
				break;
			}
		}
		for (int i = 0; i < 3; ++i) {
			goController.PlaceScores[i].Text = HighScore[i].ToString();
		}
		Controllers.soundController.PlaySound((int)Sounds.ON_GAME_OVER);
	}
	
	public void ClickHelp() {
		Instantiate(CombinationsWindow);
		Controllers.soundController.PlaySound((int)Sounds.ON_BUTTON_CLICK);
	}
	
	/// <summary>
	/// Single games return to the main menu; both chips modes return to the bet screen.
	/// </summary>
	public void Back() {
		Controllers.soundController.PlaySound((int)Sounds.ON_BUTTON_CLICK);
		switch (typeOfGame) {
		case GameType.SINGLE:
			Controllers.mainMenuController.transform.position = Vector3.zero;
			Controllers.mainMenuController.Init();
			Destroy(gameObject);
			break;
		case GameType.ON_CHIPS:
		case GameType.ON_CHIPS_CONTINUE:
			Controllers.setBetController.transform.position = Vector3.zero;
			Controllers.setBetController.Init();
			Destroy(gameObject);
			break;
		}
	}
	
	/// <summary>
	/// Training steps 4 and 11 advance on save, while steps 6, 7 and 10 refuse to save.
	/// </summary>
	public void Save() {
		if (_training) {
			switch (_training.TrainingStep){
			case 4:
			case 11:
				_training.NextStep();
				break;
			case 6:
			case 7:
			case 10:
				return;
			default:
				break;
			}
		}
		// COUNT marks that no combination was collected. Each combination type opens its window
		// only while its shared flag is unset, and the flag is then set.
		if (CurrentCollectCombination != CombinationType.COUNT && Controllers.AlreadyUsedCombinations != null) {
			if (!Controllers.AlreadyUsedCombinations[(int)CurrentCollectCombination]) {
				CollectCombinationController combationController = ((GameObject)Instantiate(CollectCombinationWindow)).GetComponent<CollectCombinationController>();
				combationController.SetText(CurrentCollectCombination);
				combationController.TypeOfCombination = CurrentCollectCombination;
				Controllers.AlreadyUsedCombinations[(int)CurrentCollectCombination] = true;
				CurrentCollectCombination = CombinationType.COUNT;
			}
		}
		// Drops score brackets and groups from the finished line before the round moves on.
		Loh = 0;
		foreach (BracketController item in Brackets) {
			Destroy(item.gameObject);
		}
		Brackets.Clear();
		ActiveCubicsPair.Clear();
		
		int score = ScoreTable.Score;
		// The guard above zero keeps single and continued games, whose target is -1, out of this
		// early win.
		if (score >= _ReaquestScore && _ReaquestScore > 0) {
			Debug.Log("Выграл по количеству очков" + _ReaquestScore + " ____ " + _WinnerChips);
			ThrowButton.controlIsEnabled = false;
			SaveButton.controlIsEnabled = false;
			EndGame();
			return;
		}
		SaveCurrentMinilevel();
		Controllers.soundController.PlaySound((int)Sounds.ON_BUTTON_CLICK);
	}
	
	/// <summary>
	/// Moves to the next round. Once the counter reaches RoundsCount it locks both buttons and ends
	/// the game; otherwise it clears the dice and opens a new score line.
	/// </summary>
	public void SaveCurrentMinilevel() {
		CurrentMinilevel++;
		if (CurrentMinilevel >= RoundsCount) {
			ThrowButton.controlIsEnabled = false;
			SaveButton.controlIsEnabled = false;
			Reset();
			EndGame();
			if (_training) {
				Destroy(_training);
				_training = null;
			}
		} else {
			Reset();
			ScoreTable.AddScoreLine(CurrentMinilevel);
			ThrowButton.controlIsEnabled = true;
			SaveButton.controlIsEnabled = false;
			ShowThrowButton = true;
		}
	}
	
	// Сбросить весь прогресс
	public void Reset() {
		AddingTable.SetActiveRecursively(false);
		FirstTime = true;
		foreach (CubicController item in ThrowCubics) {
			Destroy(item.gameObject);
		}
		ThrowCubics.Clear();
		for (int i = 0; i < PointsOnComboLine.Count; i++) {
			foreach (CubicController item in PointsOnComboLine[i].Cubics) {
				Destroy(item.gameObject);
			}
			PointsOnComboLine[i].Cubics.Clear();;
		}
		ScoreTable.ResetComboScore();
	}
	
	// Нажатие кнопки бросить кубики 
	public void Roll() {
		// Keyboard or UI rolls go through here so a disabled throw button also blocks them.
		if (ThrowButton.controlIsEnabled) {
			StartThrow();
		}
	}
	// Бросить кубики
	public void StartThrow()
	{
		// Training fixes the dice for some steps: the first list holds indices into Cubics, the
		// second holds desk slots. Steps 3, 4 and 11 refuse to throw, and step 7 fixes faces only,
		// so places stay random.
		if (_training) {
			ManuallyGenerated.Clear();
			ManuallyPlaces.Clear();
			switch (_training.TrainingStep){
				case 0:
				{
					List<int> tempGenerated = new List<int>(new int[]{1,1,2,4,3,5});
					List<int> tempPlaces = new List<int>(new int[]{1,2,0,3,5,4});
					ManuallyGenerated.AddRange(tempGenerated);
					ManuallyPlaces.AddRange(tempPlaces);
					_training.HideTrainingStep();
				}
				break;
				case 2:
				{
					List<int> tempGenerated = new List<int>(new int[]{1,1,1,4,5});
					List<int> tempPlaces = new List<int>(new int[]{1,2,0,3,5});
					ManuallyGenerated.AddRange(tempGenerated);
					ManuallyPlaces.AddRange(tempPlaces);
					_training.HideTrainingStep();
				}
				break;
				case 3:
				case 4:
				case 11:
				return;
				case 5:
				{
					List<int> tempGenerated = new List<int>(new int[]{0,0,0,0,3,2});
					List<int> tempPlaces = new List<int>(new int[]{1,2,0,3,5,6});
					ManuallyGenerated.AddRange(tempGenerated);
					ManuallyPlaces.AddRange(tempPlaces);
					_training.HideTrainingStep();
				}
				break;
				case 7:
				{
					List<int> tempGenerated = new List<int>(new int[]{1,3});
					ManuallyGenerated.AddRange(tempGenerated);
					_training.HideTrainingStep();
				}
				break;
				case 8:
				{
					List<int> tempGenerated = new List<int>(new int[]{1,1,2,2,5,5});
					List<int> tempPlaces = new List<int>(new int[]{1,2,0,3,5,6});
					ManuallyGenerated.AddRange(tempGenerated);
					ManuallyPlaces.AddRange(tempPlaces);
					_training.HideTrainingStep();
				}
				break;
				case 10:
				{
					List<int> tempGenerated = new List<int>(new int[]{0,0,1,2,3,5});
					List<int> tempPlaces = new List<int>(new int[]{1,2,0,3,5,6});
					ManuallyGenerated.AddRange(tempGenerated);
					ManuallyPlaces.AddRange(tempPlaces);
					_training.HideTrainingStep();
				}
				break;
				case 12:
					_training.NextStep();
					break;
				default:
				break;
			}
		}
		// After an adding throw all six dice were used, so the table is cleared before a fresh set
		// of dice.
		if (_add) {
			Reset();
			_add = false;
		}
		_wait = true;
		ActiveCubicsPair.Clear();
		foreach (BracketController item in Brackets) {
			Destroy(item.gameObject);
		}
		Brackets.Clear();
		CurrentCollectCombination = CombinationType.COUNT;
		AddingTable.SetActiveRecursively(false);
		if (ManuallyGenerated.Count > 0)
		{
			CubicsNeedToGenerate = ManuallyGenerated.Count;
			if (FirstTime) {
				CurrentComboLine = 0;
				CubicsUsingOnMinilevel = 0;
			} else {
				foreach (CubicController item in PointsOnComboLine[CurrentComboLine].Cubics) {
					item.transform.tag = "Untagged";
				}
				CurrentComboLine++;
			}
		}
		else if (FirstTime) {
			CubicsNeedToGenerate = 6;
			CurrentComboLine = 0;
			CubicsUsingOnMinilevel = 0;
			} else {
			CubicsNeedToGenerate = ThrowCubics.Count;
			foreach (CubicController item in PointsOnComboLine[CurrentComboLine].Cubics) {
				item.transform.tag = "Untagged";
			}
			CurrentComboLine++;
		}
		// Adds a score slot for the line that CheckScore will write through CurrentComboLine.
		ScoreTable.ComboLineScore.Add(0);
		
		foreach (CubicController item in ThrowCubics) {
			Destroy(item.gameObject);
		}
		ThrowCubics.Clear();
		
		// Cleared before generation so a throw that is interrupted still counts as the first of
		// the round.
		FirstTime = false;
		CubicsGeneration();
		// _wait stays true and both buttons stay off during the animation, so Update ignores
		// clicks until EndThrow accepts the throw.
		_globalAnimation.Play("Cup");
		ShowThrowButton = false;
		ThrowButton.controlIsEnabled = false;
		SaveButton.controlIsEnabled = false;
		Controllers.soundController.PlaySound((int)Sounds.ON_SHAKY_CLICK);
	}
	
	// Появление кубиков на сцене
	public void EndThrow() {
		// Steps that forced dice in StartThrow advance once those dice land.
		if (_training) {
			switch (_training.TrainingStep){
			case 0:
			case 2:
			case 5:
			case 7:
			case 8:
			case 10:
				_training.NextStep();
				break;
			default:
				break;
			}
		}
			// A throw with nothing to score plays the "Loh" animation and leaves _wait true, so no
			// die can be picked.
			if (!IsLucky()) {
			Controllers.soundController.PlaySound((int)Sounds.ON_HOHOTALE);
			_globalAnimation.Play("Loh");
			Loh++;
			if (_training)
				if (_training.TrainingStep == 11)
					_training.NextStep();
			if (Loh == 3) {
				ScoreTable.ScoreLines[CurrentMinilevel].GuaranteedScoreArray[ScoreTable.ScoreLines[CurrentMinilevel].CurrentAddingMinilevel] += -1000;
				Loh = 0;
			}
			ScoreTable.SetLohScore();
		} else {
			_wait = false;
		}
		Halo.HideHalo();
		// Each die jumps to its desk slot and becomes a child of it, so the slot's animation moves
		// the die too.
		for (int i = 0; i < ThrowCubics.Count; i++) {
			ThrowCubics[i].transform.position = PointsOnDesk[ThrowCubics[i].PanelPlace].transform.position;
			ThrowCubics[i].transform.parent = PointsOnDesk[ThrowCubics[i].PanelPlace].transform;
			PointsOnDesk[ThrowCubics[i].PanelPlace].animation.Play();
		}
	}
	
	// Создаие кубиков.
	private void CubicsGeneration() {
		// One flag per desk slot; taken slots are retried, so dice never share a slot as long as
		// fewer than seven are made.
		bool[] placesState  = new bool[7] {false, false, false, false, false, false, false};
		int cubicId = 0;
		for (int i = 0; i < CubicsNeedToGenerate; i++) {
			if (ManuallyGenerated.Count == 0) {
				// Range(0, 1200) excludes 1200, and 1200 is a multiple of 6, so every prefab index
				// 0 to 5 is equally likely.
				cubicId = UnityEngine.Random.Range(0, 1200) % 6;
			}
			else
			{
				cubicId = ManuallyGenerated[i];
			}
			CubicController tempCubic = (CubicController)Instantiate(Cubics[cubicId]);
			// Order of creation, used by Sort to break ties between equal faces.
			tempCubic.GeneredNumber = i;
			if (ManuallyPlaces.Count == 0) {
				int rPlace = 0;
				do {
					// The range 0 to 699 is a multiple of 7, so each of the seven slots is equally
					// likely on every try.
					rPlace = UnityEngine.Random.Range(0, placesState.Length * 100) % placesState.Length;
				} while (placesState[rPlace]);
				placesState[rPlace] = true;
				tempCubic.PanelPlace = rPlace;
			} else {
				tempCubic.PanelPlace = ManuallyPlaces[i];
			}
			tempCubic.transform.position = Cubics[cubicId].transform.position;
			ThrowCubics.Add(tempCubic);
		}
	}
	
	// Есть ли на кубиках 1 5 или 3 пары
	private bool IsLucky() {
		// A throw can score if it shows any 1 or 5, any value three or more times, or three pairs.
		// For example, 2,2,3,3,4,4 gives countPair 3, while 2,2,3,4,6,6 gives 2 and fails. No dice
		// returns false.
		List<Pair> Pairs = CubicsToPair(ThrowCubics);
		int countPair = 0;
		for (int i = 0; i < Pairs.Count; i++) {
			if (Pairs[i].Number == 1 || Pairs[i].Number == 5) {
				return true;
			} else {
				if (Pairs[i].Cubics.Count >= 3)
					return true;
				else
					countPair += Pairs[i].Cubics.Count/2;
			}
		}
		if (countPair == 3)
			return true;
		return false;
	}
	
	// Распределение кубиков пары
	private List<Pair> CubicsToPair(List<CubicController> _list) {
		// Groups dice by Number in first-seen order, and each group keeps the input order; an
		// empty list gives no groups.
		List<Pair> Pairs = new List<Pair>();
		if (_list.Count == 0) {
			return Pairs;
		}
		for (int i = 0; i < _list.Count; i++) {
			bool find = false;
			int tempPName = -1;
			for (int j = 0; j < Pairs.Count; j++) {
				if (Pairs[j].Number == _list[i].Number) {
					find = true;
					tempPName = j;
					break;
				}
			}
			if (!find) {
				Pair pr = new Pair();
				pr.Number = _list[i].Number;
				pr.Cubics = new List<CubicController>();
				pr.Cubics.Add(_list[i]);
				Pairs.Add(pr);
			} else {
				Pairs[tempPName].Cubics.Add(_list[i]);
			}
		}
		return Pairs;
	}
	
	
	void Update ()
	{
		// Clicks are locked while a throw is waiting or cannot score.
		if (_wait)
			return;
		Transform ActonCubicTransform = null;
		RaycastHit hit;
		
		// Only objects tagged "Cubic" within 50 units of the cursor count, so untagged dice on
		// earlier lines stay locked.
		if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit , 50f)) {
			if (hit.transform.tag == "Cubic") {
				ActonCubicTransform = hit.transform;
				ActiveCubic = hit.transform.GetComponent<CubicController>();
			}
		}
		if (ActonCubicTransform != null) {
			// The halo follows the hovered die just in front of it; its argument is true for dice
			// still on the desk.
			Halo.transform.position = new Vector3(ActonCubicTransform.position.x, ActonCubicTransform.position.y, -0.01f);
			if (Halo.Activation == 0) {
				Halo.ShowHalo(!ActiveCubic.IsOnComboLine);
			}
		} else {
			if (Halo.Activation != 0) {
				Halo.HideHalo();
			}
			ActiveCubic = null;
		}
		
		// A click moves a desk die onto the current line, or a line die back to its own desk slot.
		// CubicsUsingOnMinilevel counts dice placed in the round over all lines, so it goes up or
		// down by one per move.
		if (Input.GetMouseButtonDown(0) && ActiveCubic) {
			if (!ActiveCubic.IsOnComboLine) {
				PointsOnComboLine[CurrentComboLine].Cubics.Add(ActiveCubic);
				ActiveCubic.IsOnComboLine = true;
				ActiveCubic.SetState(1);
				ThrowCubics.Remove(ActiveCubic);
				CubicsUsingOnMinilevel++;
				ActiveCubic = null;
			} else {
				ThrowCubics.Add(ActiveCubic);
				ActiveCubic.transform.position = PointsOnDesk[ActiveCubic.PanelPlace].transform.position;
				ActiveCubic.transform.parent = PointsOnDesk[ActiveCubic.PanelPlace].transform;
				ActiveCubic.IsOnComboLine = false;
				ActiveCubic.SetState(0);
				PointsOnComboLine[CurrentComboLine].Cubics.Remove(ActiveCubic);
				CubicsUsingOnMinilevel--;
				ActiveCubic = null;
			}
			Refresh();
			CheckScore();
			Controllers.soundController.PlaySound((int)Sounds.ON_FRY_PAN);
		}
		
		
	}
	
	// Сортировка кубиков на строке комбинаций
	private int Sort(CubicController _a, CubicController _b) {
		// Compares by face and then by creation order; both results are clamped to -1, 0 or 1 for
		// List.Sort.
		int tempCompear = Mathf.Clamp(_a.Number - _b.Number, -1, 1);
		if (tempCompear == 0) {
			tempCompear = Mathf.Clamp(_a.GeneredNumber - _b.GeneredNumber, -1, 1);
			}
		return tempCompear;
	}
	// Обновление всех кубиков на строке комбинаций
	public void Refresh() {
		// Sorts the current line and puts die i on Points[i], so the line needs at least as many
		// points as it has dice.
		ComboLinePoints combLine = PointsOnComboLine[CurrentComboLine];
		combLine.Cubics.Sort(new Comparison<CubicController>(Sort));
		for (int i = 0; i < combLine.Cubics.Count; ++i) {
			combLine.Cubics[i].transform.position = combLine.Points[i].transform.position;
			combLine.Cubics[i].transform.parent = combLine.Points[i].transform;
			combLine.Cubics[i].ComboLinePlace = i;
		}
	}
	// Проверка на комбинации
	public void CheckScore() {
		// Rebuilds the brackets and groups from scratch on each click, so nothing from the
		// previous layout remains.
		ComboLinePoints combLine = PointsOnComboLine[CurrentComboLine];
		foreach (BracketController item in Brackets) {
			Destroy(item.gameObject);
		}
		Brackets.Clear();
		ActiveCubicsPair.Clear();
		ActiveCubicsPair = CubicsToPair(combLine.Cubics);
		int score = 0;
		ShowThrowButton = true;
		// The case is chosen by how many distinct faces lie on the line. An empty line blocks the
		// throw, and 1, 2, 4 or 5 faces are scored group by group.
		switch (ActiveCubicsPair.Count) {
			case 0: 
				ShowThrowButton = false;
			break;
			case 1:
			case 2:
			case 4:
			case 5:
			{
				for (int i = 0; i < ActiveCubicsPair.Count; i++) {
					score += GetCubicScore(ActiveCubicsPair[i]);
				}
			}
			break;
			case 3:
			{
				// Проверка на 3 пары
				int pairCount = 0;
				for (int i = 0; i < ActiveCubicsPair.Count; i++) {
					if (ActiveCubicsPair[i].Cubics.Count >= 2) {
						pairCount += ActiveCubicsPair[i].Cubics.Count / 2;
					}
				}
				if (pairCount == 3) {
					score += 750;
					for (int i = 0; i < ActiveCubicsPair.Count; i++) {
						foreach (CubicController item  in ActiveCubicsPair[i].Cubics) {
							item.SetState(1);
						}
					}
					CurrentCollectCombination = CombinationType.TREE_PAIR;
					Vector3 textPos = ActiveCubicsPair[1].Cubics[0].transform.position + ActiveCubicsPair[1].Cubics[1].transform.position;
					textPos /= 2;
					CreateBracket(BracketType.SIX_CUBICS, textPos + new Vector3(0, 3.5f, 0), "750");
				} else {
					for (int i = 0; i < ActiveCubicsPair.Count; i++) {
						score += GetCubicScore(ActiveCubicsPair[i]);
					}
				}
			}
			break;
			case 6:
			{
				// Six different faces add 1000 to the guaranteed score instead of the line score,
				// which stays 0. The bracket is centred between the third and fourth dice.
				ScoreTable.ScoreLines[CurrentMinilevel].GuaranteedScoreArray[ScoreTable.ScoreLines[CurrentMinilevel].CurrentAddingMinilevel] += 1000;
				ShowThrowButton = true;
				CurrentCollectCombination = CombinationType.GUARANTEED;
				for (int i = 0; i < ActiveCubicsPair.Count; i++) {
					foreach (CubicController item in ActiveCubicsPair[i].Cubics) {
						item.SetState(1);
					}
				}
				Vector3 textPos = ActiveCubicsPair[2].Cubics[0].transform.position + ActiveCubicsPair[3].Cubics[0].transform.position;
				textPos /= 2;
				CreateBracket(BracketType.SIX_CUBICS, textPos + new Vector3(0, 3.5f, 0), "1000");
			}
			break;
			default:
			{
			}
			break;
		}
		// GetCubicScore may have set ShowThrowButton to false, so any die that cannot score on the
		// line blocks the next throw.
		ScoreTable.ComboLineScore[CurrentComboLine] = score;
		
		
		ScoreTable.RefreshScore();
		ThrowButton.controlIsEnabled = ShowThrowButton;
		// Training watches for exact totals (300 overall, 2000 on the line) or all six dice used
		// before it moves to the next step.
		if (_training) {
			switch (_training.TrainingStep){
				case 1:
					if (score != 0)
						_training.NextStep();
				break;
				case 3:
				case 4:
					if (ScoreTable.Score == 300 && ShowThrowButton)
						_training.ShowStep(4);
					else
						_training.ShowStep(3);
				break;
				case 6:
				case 7:
					if (score == 2000 && ShowThrowButton)
						_training.ShowStep(7);
					else
						_training.ShowStep(6);
				break;
				case 9:
					if (CubicsUsingOnMinilevel == 6)
						_training.NextStep();
				break;
				case 11:
					_training.HideTrainingStep();
				break;
				default:
				break;
			}
		}
		// When all six dice are used and all of them score, the adding table opens, both buttons
		// lock, and the line dice are untagged so they cannot be moved back.
		if (ShowThrowButton && CubicsUsingOnMinilevel == 6) {
			ThrowButton.controlIsEnabled = false;
			SaveButton.controlIsEnabled = false;
			_globalAnimation.Play("Adding");
			AddingTable.SetActiveRecursively(true);
			foreach (CubicController item in PointsOnComboLine[CurrentComboLine].Cubics) {
				item.transform.tag = "Untagged";
			}
			Controllers.soundController.PlaySound((int)Sounds.ON_ADDING_SHOW);
		} else {
			// Saving needs at least 300 in the round's mini-level plus guaranteed score, and a
			// line where every die scores.
			if (ScoreTable.ScoreLines[CurrentMinilevel].ScoreMiniLevel
				+ ScoreTable.ScoreLines[CurrentMinilevel].ScoreGuaranteed
				>= 300 && ShowThrowButton) {
				SaveButton.controlIsEnabled = true;
			} else {
				SaveButton.controlIsEnabled = false;
			}
		}
	}
	
	// Бросить кубики на добивании
	public void AddingThrow() {
		// Shows the collected-combination window once per type, as Save does, before the extra
		// throw.
		if (CurrentCollectCombination != CombinationType.COUNT && Controllers.AlreadyUsedCombinations != null) {
			if (!Controllers.AlreadyUsedCombinations[(int)CurrentCollectCombination]) {
				CollectCombinationController combationController = ((GameObject)Instantiate(CollectCombinationWindow)).GetComponent<CollectCombinationController>();
				combationController.SetText(CurrentCollectCombination);
				combationController.TypeOfCombination = CurrentCollectCombination;
				Controllers.AlreadyUsedCombinations[(int)CurrentCollectCombination] = true;
				CurrentCollectCombination = CombinationType.COUNT;
			}
		}
		ThrowButton.controlIsEnabled = true;
		SaveButton.controlIsEnabled = true;
		ScoreTable.SetAddingThrow();
		// Unlocks clicks; _add makes the next StartThrow clear the table and throw six fresh dice.
		_wait = false;
		_add = true;
	}
	
	// Вывод очков за замышку
	private int GetCubicScore(Pair _pair) {
		// Three or more 1s score 1000 plus 1000 per extra die, and fewer score 100 each; for
		// example, four 1s give 2000. Fives follow the same rule with 500 and 50.
		int score = 0;
		if (_pair.Number == 1) // Закладки с 1
		{
			if (_pair.Cubics.Count >= 3) {
				score += 1000 + 1000 * (_pair.Cubics.Count - 3);
				CreateBracket(BracketType.THREE_CUBICS, _pair.Cubics[1].transform.position + new Vector3(0, 3.5f, 0), "1000");
				for (int i = 3; i < _pair.Cubics.Count; i++) {
					CreateBracket(BracketType.ONE_CUBIC, _pair.Cubics[i].transform.position + new Vector3(0, 3.5f, 0), "1000");
				}
			} else {
				score += 100 * _pair.Cubics.Count;
				for (int i = 0; i < _pair.Cubics.Count; i++) {
					CreateBracket(BracketType.ONE_CUBIC, _pair.Cubics[i].transform.position + new Vector3(0, 3.5f, 0), "100");
				}
			}
			foreach (CubicController item in _pair.Cubics) {
				item.SetState(1);
			}
		} else if (_pair.Number == 5) // Пары с 5
		{
			if (_pair.Cubics.Count >= 3) {
				score += 500 + 500 * (_pair.Cubics.Count - 3);
				CreateBracket(BracketType.THREE_CUBICS, _pair.Cubics[1].transform.position + new Vector3(0, 3.5f, 0), "500");
				for (int i = 3; i < _pair.Cubics.Count; i++) {
					CreateBracket(BracketType.ONE_CUBIC, _pair.Cubics[i].transform.position + new Vector3(0, 3.5f, 0), "500");
				}
			} else {
				score += 50 * _pair.Cubics.Count;
				for (int i = 0; i < _pair.Cubics.Count; i++) {
					CreateBracket(BracketType.ONE_CUBIC, _pair.Cubics[i].transform.position + new Vector3(0, 3.5f, 0), "50");
				}
			}
			foreach (CubicController item in _pair.Cubics) {
				item.SetState(1);
			}
		}  else if (_pair.Cubics.Count >= 3)  {
			// Other faces score only as three or more: 100 times the face plus the same for each
			// extra die. For example, four 4s give 400 + 400 = 800.
			score += 100 * _pair.Number + 100 * _pair.Number * (_pair.Cubics.Count - 3);
			CreateBracket(BracketType.THREE_CUBICS, _pair.Cubics[1].transform.position + new Vector3(0, 3.5f, 0), (100 * _pair.Number).ToString());
			for (int i = 3; i < _pair.Cubics.Count; i++) {
				CreateBracket(BracketType.ONE_CUBIC, _pair.Cubics[i].transform.position + new Vector3(0, 3.5f, 0), (100 * _pair.Number).ToString());
			}
			foreach (CubicController item in _pair.Cubics) {
				item.SetState(1);
			}
		} else {
			// Fewer than three of a face other than 1 or 5 scores nothing, marks those dice with
			// state 2 and a "?" bracket, and blocks the throw.
			ShowThrowButton = false;
			for (int i = 0; i < _pair.Cubics.Count; i++) {
				CreateBracket(BracketType.ONE_CUBIC, _pair.Cubics[i].transform.position + new Vector3(0, 3.5f, 0), "?");
			}
			foreach (CubicController item in _pair.Cubics) {
				item.SetState(2);
			}
		}
		// Four, five or six of one face also marks a combination type for the window opened on
		// save or adding.
		switch (_pair.Cubics.Count) {
			case 4:
			CurrentCollectCombination = CombinationType.FOUR;
			break;
			case 5:
			CurrentCollectCombination = CombinationType.FIVE;
			break;
			case 6:
			CurrentCollectCombination = CombinationType.SIX;
			break;
			default:
			break;
		}
		return score;
	}
	
	void SetAvatar() {
		// Shows the signed-in player's avatar and chips, or the default texture with zero chips.
		if (Controllers.PLController != null && Controllers.PLController.Me != null) {
			Player1.SetData(Controllers.PLController.Me.Avatar, Controllers.PLController.Me.ChipsCount);
		} else {
			Player1.SetData(NoAvatar, 0);
		}
	}
	
	/// <summary>
	/// Defaults of -1 mean no score target and no prize, which keeps Save's early win off.
	/// </summary>
	public void StartOnChipsGame(int _score = -1, int _chips = -1) {
		_ReaquestScore = _score;
		_WinnerChips = _chips;
		SetAvatar();
		typeOfGame = GameType.ON_CHIPS;
	}
	
	/// <summary>
	/// Training creates its window and hides the back button until EndGame restores it.
	/// </summary>
	public void StartSingleGame(bool _useTraining = false) {
		_ReaquestScore = -1;
		_WinnerChips = -1;
		SetAvatar();
		typeOfGame = GameType.SINGLE;
		if (_useTraining) {
			_training = ((GameObject)Instantiate(TrainingWindow)).GetComponent<TrainingController>();
			BackButton.SetActiveRecursively(false);
		}
	}
	
	// Создает скобку
	private void CreateBracket(BracketType _type, Vector3 _position, string _text) {
		// Every bracket is stored in Brackets so CheckScore, Save, StartThrow and OnDestroy can
		// remove it later.
		BracketController bracketController = ((GameObject)Instantiate(BracketSource)).GetComponent<BracketController>();
		bracketController.SetBraket(_type, _text);
		bracketController.transform.position = _position;
		Brackets.Add(bracketController);
	}
}
