using UnityEngine;
using System.Collections;

public class TimerController : MonoBehaviour
{
	public SpriteText TimerText;			// Текст с текущим временем
	public int CountTime = 0;				// Текущее время
	public int MaxCount;					// Максимальное время

	public GameCallback OnEndCount;			// Чтобы после того как закончилось время вызывать событие
	public GameCallback OnEndGame;			// Чтобы после того как закончилось время завершения вызывать событие

	void Start()
	{
		CountTime = 0;
	}
	
	
	/// <summary>
	/// Shows MaxCount down to 0, one step per second. OnEndCount fires right after 0 is shown.
	/// Fourteen seconds later, at -15, OnEndGame fires and counting ends. With MaxCount 30 that is
	/// at 30 s and 44 s.
	/// </summary>
	public IEnumerator Counting()
	{
		while(true)
		{
			if(CountTime >= 0)
				TimerText.Text = CountTime.ToString();

			CountTime--;

			if(CountTime == -1)
			{
				Debug.Log("Прошло проверку");
				if(OnEndCount != null)
					OnEndCount();
			}

			if(CountTime <= -15)
			{
				Debug.Log("Прошло проверку ожидания");
				if(OnEndGame != null)
					OnEndGame();
				yield break;
			}
			yield return new WaitForSeconds(1.0f);
		}
	}

	/// <summary>
	/// Стартовать таймер
	/// </summary>
	public void StartTimer()
	{
		CountTime = MaxCount;
		// Started by name so StopCoroutine("Counting") can stop it.
		StartCoroutine("Counting");
	}

	/// <summary>
	/// Сбросить таймер
	/// </summary>
	public void ResetTimer()
	{
		// Only restores the value. A running count continues from MaxCount, but a finished one is
		// not restarted.
		CountTime = MaxCount;
	}

	/// <summary>
	/// Остановить таймер
	/// </summary>
	public void StopTimer()
	{
		StopCoroutine("Counting");
	}

	/// <summary>
	/// Показать таймер (если до этого он был скрыт) и запустить
	/// </summary>
	/// <param name="_run">Запустить таймер при после включения</param>
	public void ShowTimer(bool _run = true)
	{
		gameObject.SetActiveRecursively(true);
		if(_run)
			StartTimer();
	}

	/// <summary>
	/// Скрыть таймер (если до этого он был показан)
	/// </summary>
	/// <param name="_stop">Остановить таймер после выключения</param>
	public void HideTimer(bool _stop = true)
	{
		gameObject.SetActiveRecursively(false);
		if(_stop)
			StopTimer();
	}
}
