/*
 * Runs the chips game's setup screen. The player steps the bet by 10 and picks one of six targets,
 * and the prize shown is the bet times that target's multiplier. Starting takes the bet through
 * the director and opens a new desk with the target and the prize; Back returns to the main menu.
 * Screens are shown and hidden by moving them, and Init registers Back with the director, which
 * both StartGame and Back pop.
 */
using UnityEngine;

// The bet screen of the chips game: the bet, the target score and the prize
public class SetBetController : MonoBehaviour
{
	public GameObject GameDesk;
	public SpriteText BetText;
	public SpriteText ScoreText;
	public SpriteText PrizeText;
	public UIButton StartBtn;

	public int Bet = 10;
	public int Target = 0;

	// A target score pays the bet times its multiplier
	public static int[] TargetScores = { 5000, 5500, 6000, 7000, 8000, 9000 };
	public static float[] Multipliers = { 1.5f, 2f, 2.5f, 5f, 10f, 25f };

	void Start()
	{
		Controllers.setBetController = this;
	}

	public void Show()
	{
		Controllers.mainMenuController.transform.position = new Vector3(0, -100, 0);
		transform.position = Vector3.zero;
		Init();
	}

	public void Init()
	{
		Controllers.director.SetBackState(gameObject, "Back");
		Bet = Mathf.Clamp(Bet, 10, Mathf.Max(10, Chips()));
		Refresh();
	}

	int Chips()
	{
		return Controllers.PLController.Me.ChipsCount;
	}

	public static int Prize(int _bet, int _target)
	{
		// The cast truncates: a bet of 15 at index 0 gives 22.5, so the prize is 22.
		return (int)(_bet * Multipliers[_target]);
	}

	void Refresh()
	{
		BetText.Text = Bet.ToString();
		ScoreText.Text = TargetScores[Target].ToString();
		PrizeText.Text = Prize(Bet, Target).ToString();
		// With fewer than 10 chips the start button is off, since the bet never drops under 10.
		StartBtn.controlIsEnabled = Chips() >= 10;
	}

	public void BetUp()
	{
		Bet = Mathf.Clamp(Bet + 10, 10, Mathf.Max(10, Chips()));
		Refresh();
	}

	public void BetDown()
	{
		Bet = Mathf.Clamp(Bet - 10, 10, Mathf.Max(10, Chips()));
		Refresh();
	}

	public void TargetUp()
	{
		Target = Mathf.Clamp(Target + 1, 0, TargetScores.Length - 1);
		Refresh();
	}

	public void TargetDown()
	{
		Target = Mathf.Clamp(Target - 1, 0, TargetScores.Length - 1);
		Refresh();
	}

	public void StartGame()
	{
		Controllers.soundController.PlaySound((int)Sounds.ON_BUTTON_CLICK);
		Controllers.director.PopBackState();
		Controllers.director.UpdateChips(-Bet);
		transform.position = new Vector3(0, 100, 0);
		GameObject desk = (GameObject)Instantiate(GameDesk);
		desk.GetComponent<DeskController>().StartOnChipsGame(TargetScores[Target], Prize(Bet, Target));
	}

	public void Back()
	{
		Controllers.soundController.PlaySound((int)Sounds.ON_BUTTON_CLICK);
		Controllers.director.PopBackState();
		transform.position = new Vector3(0, 100, 0);
		Controllers.mainMenuController.transform.position = Vector3.zero;
		Controllers.mainMenuController.Init();
	}
}
