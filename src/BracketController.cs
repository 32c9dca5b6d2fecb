using UnityEngine;

public enum BracketType
{
	ONE_CUBIC = 0,
	THREE_CUBICS = 1,
	SIX_CUBICS = 2
}

// The bracket with the points over a combination's dice
public class BracketController : MonoBehaviour
{
	public GameObject[] Brackets;	// One look for each BracketType
	public SpriteText Text;

	public void SetBraket(BracketType _type, string _text)
	{
		for(int i = 0; i < Brackets.Length; i++)
			Brackets[i].SetActiveRecursively(i == (int)_type);
		Text.Text = _text;
	}
}
