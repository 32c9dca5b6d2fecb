/*
 * Forwards the play-again and back-to-lobby buttons to the callbacks its creator sets.
 */
using UnityEngine;

public class GameOverController : MonoBehaviour
{
	public GameCallback OnPlayAgain;
	public GameCallback OnBackToLobby;

	public SpriteText ScoreText;
	public SpriteText[] PlaceScores;	// The top three

	public void PlayAgain()
	{
		OnPlayAgain();
	}

	public void BackToLobby()
	{
		OnBackToLobby();
	}
}
