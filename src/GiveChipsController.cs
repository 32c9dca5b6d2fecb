/*
 * Shows the score and chips set before its Start; TakeChips adds those chips through the director
 * and destroys the window.
 */
using UnityEngine;

// Chips for a new top score
public class GiveChipsController : MonoBehaviour
{
	public int Score;
	public int Chips;
	public SpriteText ScoreText;
	public SpriteText ChipsText;

	void Start()
	{
		ScoreText.Text = Score.ToString();
		ChipsText.Text = Chips + " chips";
	}

	public void TakeChips()
	{
		Controllers.soundController.PlaySound((int)Sounds.ON_BUTTON_CLICK);
		Controllers.director.UpdateChips(Chips);
		Destroy(gameObject);
	}
}
