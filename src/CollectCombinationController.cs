/*
 * Fills a popup's name and worth texts for a collected combination, and destroys the popup with a
 * click sound when it is closed. COUNT is no combination and, like any value without a case,
 * leaves the texts as they were.
 */
using UnityEngine;

public enum CombinationType
{
	TREE_PAIR = 0,
	GUARANTEED = 1,
	FOUR = 2,
	FIVE = 3,
	SIX = 4,
	COUNT
}

// Shown the first time a combination is collected
public class CollectCombinationController : MonoBehaviour
{
	public SpriteText NameText;
	public SpriteText WorthText;
	public CombinationType TypeOfCombination;

	public void SetText(CombinationType _type)
	{
		switch(_type) {
		case CombinationType.TREE_PAIR:
			NameText.Text = "Three pairs";
			WorthText.Text = "750";
			break;
		case CombinationType.GUARANTEED:
			NameText.Text = "Six different";
			WorthText.Text = "1000 guaranteed";
			break;
		case CombinationType.FOUR:
			NameText.Text = "Four of a kind";
			WorthText.Text = "Twice three of a kind";
			break;
		case CombinationType.FIVE:
			NameText.Text = "Five of a kind";
			WorthText.Text = "Three times three of a kind";
			break;
		case CombinationType.SIX:
			NameText.Text = "Six of a kind";
			WorthText.Text = "Four times three of a kind";
			break;
		}
	}

	public void Close()
	{
		Controllers.soundController.PlaySound((int)Sounds.ON_BUTTON_CLICK);
		Destroy(gameObject);
	}
}
