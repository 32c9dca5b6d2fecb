/*
 * Shows a win or lose text; Continue runs the optional callback first and then destroys the
 * window.
 */
using UnityEngine;

// The end of a two-player match
public class MultiplayerEndController : MonoBehaviour
{
	public PlayerController Player1;
	public PlayerController Player2;
	public SpriteText ResultText;

	public GameCallback OnContinue;

	public void Init(bool _win)
	{
		ResultText.Text = _win ? "You win!" : "You lose!";
	}

	public void Continue()
	{
		if(OnContinue != null)
			OnContinue();
		Destroy(gameObject);
	}
}
