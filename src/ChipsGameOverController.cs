/*
 * Shows the result of a chips game. SetData fills the chips and score labels and picks a
 * bet-multiplier line from the requested score. The buttons forward to the OnPlayAgain,
 * OnBackToLobby and OnContinue callbacks. Share posts the multiplier line through the Facebook
 * controller and then disables its button.
 */
using UnityEngine;

public class ChipsGameOverController : MonoBehaviour
{
	public GameCallback OnPlayAgain;
	public GameCallback OnBackToLobby;
	public GameCallback OnContinue;
	
	// Use this for initialization
	void Start () 
	{
		Controllers.director.SetBackState(gameObject, "BackToLobby");
	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}
	
	public SpriteText Score;
	public SpriteText Chips;
	public SpriteText Multiplied;
	
	public void SetData(int _chips, int _score, int _requestScore) 
	{ 
		Chips.Text = _chips + " chips";
		Score.Text = _score + " score";
		
		// Only the six listed target scores set a line; for example, 6000 gives the 2.5 times
		// text, and any other value leaves the label's previous text.
		switch(_requestScore) {
		case 5000:
			Multiplied.Text = "My bet was multiplied 1.5 times!";
			break;
		case 5500:
			Multiplied.Text = "My bet was multiplied 2 times!";
			break;
		case 6000:
			Multiplied.Text = "My bet was multiplied 2.5 times!";
			break;
		case 7000:
			Multiplied.Text = "My bet was multiplied 5 times!";
			break;
		case 8000:
			Multiplied.Text = "My bet was multiplied 10 times!";
			break;
		case 9000:
			Multiplied.Text = "My bet was multiplied 25 times!";
			break;
		}
	}
	
	public void PlayAgain()
	{
		OnPlayAgain();
	}
	
	public void BackToLobby()
	{
		// Pops the back state registered in Start before handing control to the lobby callback.
		Controllers.director.PopBackState();
		OnBackToLobby();
	}
	
	public void Continue()
	{
		OnContinue();
	}
	
	public UIButton ShareButton;
	
	public void Share()
	{
		string message = "I'm a real PRO!\n";
		message += Multiplied.Text + "\nI got the TOP of Mafia Farkle and won!";
		Debug.Log("Посылка сообщения: " + message);
		StartCoroutine(FB_Controller.PublishLink(message, string.Empty, -1));
		
		// After one post the button is turned off, so the same result is shared once per window.
		ShareButton.controlIsEnabled = false;
	}
}
