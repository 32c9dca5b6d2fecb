using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Keeps one ScoreLine per level, each split into throws. Score is the sum over all lines of
/// ScoreMiniLevel plus ScoreGuaranteed.
/// </summary>
public class ScoreController : MonoBehaviour
{
	[System.Serializable]
	public class ScoreLine
	{
		public int ScoreMiniLevel = 0;		// Набранные в этом подуровне очки (если это не гарантированные очки)
		public int ScoreGuaranteed = 0;		// Кол-во гарантированных очков на этом подуровне
		public int CurrentAddingMinilevel;	// Текущий добавляемый подуровень
		/// <summary>
		/// Both arrays hold CurrentAddingMinilevel + 1 entries and grow together in AddScoreLine
		/// and SetAddingThrow.
		/// </summary>
		public List<int> MinilevelScoreArray = new List<int>(); // Массив набранных очков в каждом подуровне
		public List<int> GuaranteedScoreArray = new List<int>(); // Массив гарантированных очков в каждом подуровне
	}

	public UIScrollList List;				// Список элементов очков
	public GameObject ScoreLinaPrefab;		// Префаб для строки очков
	public ScoreLineController ActiveScoreLine; // Ссылка на активную строку набранных очков
	public List<ScoreLine> ScoreLines;		// Массив очков (уровней)
	public int Score = 0;					// Набранные очки всего в игре

	// Свойства очков комбинаций между кубиками
	public List<SpriteText> ComboLineScoreText;	// Тексты очков комбинаций
	public List<int> ComboLineScore = new List<int>(); // Массив очков комбинаций

	public SpriteText ScoreText; // Текст набранных очков
	/// <summary>
	/// Used as an index into ScoreLines, so lines must be added for levels 0, 1, 2 in order.
	/// </summary>
	public int Minilevel = 0; // Текущий подуровень очков (идет зарядка очками)

	void Start()
	{
		// Сброшиваем всех счет
		Score = 0;
		foreach(SpriteText _t in ComboLineScoreText)
			_t.Text = string.Empty;
		ScoreText.Text = Score.ToString();
	}

	/// <summary>
	/// Сброс списка очков
	/// </summary>
	public void Reset()
	{
		// Стираем всех и решоут очки
		List.ClearList(true);
		Score = 0;
		foreach(SpriteText _t in ComboLineScoreText)
			_t.Text = string.Empty;
		ScoreText.Text = Score.ToString();
		ScoreLines.Clear();
		// Leaves one empty line for level 0, so ScoreLines[Minilevel] is valid right after a
		// reset.
		AddScoreLine(0);
	}


	void Update()
	{

	}

	/// <summary>
	/// Добавляет новую строку очков (новый уровень) + подуровни
	/// </summary>
	/// <param name="_level">Текущий уровень игры</param>
	public void AddScoreLine(int _level)
	{
		Minilevel = _level;
		ScoreLine _scoreLine = new ScoreLine();
		_scoreLine.MinilevelScoreArray = new List<int>();
		_scoreLine.MinilevelScoreArray.Add(0);
		_scoreLine.GuaranteedScoreArray.Add(0);
		_scoreLine.CurrentAddingMinilevel = 0;
		ScoreLines.Add(_scoreLine);
		ActiveScoreLine = List.CreateItem(ScoreLinaPrefab).gameObject.GetComponent<ScoreLineController>();
		ActiveScoreLine.transform.localScale = new Vector3(15.0f, 4.0f, 1.0f);
		ActiveScoreLine.GuaranteedScore.Text = string.Empty;
		ActiveScoreLine.GuaranteedPicture.SetActiveRecursively(false);
		// Shown 1-based: level 0 displays as 1.
		ActiveScoreLine.MinilevelNumber.Text = (_level + 1).ToString();
		ActiveScoreLine.MinilevelScore.Text = "0";
		// Scrolls to the end of the list so the new line is in view.
		List.ScrollListTo(1.0f);
	}

	// Вызывается когда мы увеличиваем подуровень
	/// <summary>
	/// Увеличивает текущий подуровень очков и сбрасывает все комбинации
	/// </summary>
	public void SetAddingThrow()
	{
		ScoreLine _scoreLine = ScoreLines[Minilevel];
		_scoreLine.MinilevelScoreArray.Add(0);
		_scoreLine.GuaranteedScoreArray.Add(0);
		// Earlier throws keep their values and still count in RefreshScore. Only the new throw
		// starts at 0.
		_scoreLine.CurrentAddingMinilevel++;
		ResetComboScore();
	}
	
	/// <summary>
	/// Сбрасывает куб. комбинации и позиции
	/// </summary>
	public void ResetComboScore()
	{
		for(int i = 0; i < ComboLineScoreText.Count; i++)
		{
			ComboLineScoreText[i].Text = string.Empty;
		}
		// ComboLineScore entries map to ComboLineScoreText by index, so its count must not exceed
		// the number of texts.
		ComboLineScore.Clear();
	}

	// Обновить отображаемые очки в строке (строки создаются в пул-ом листе)
	/// <summary>
	/// Обновить отображаемые очки в строке (строки создаются в пул-ом листе)
	/// </summary>
	public void RefreshScore()
	{
		ScoreLine _scoreLine = ScoreLines[Minilevel]; // Берем текущий уровень, нужен для набирания очков в текущем подуровне
		_scoreLine.ScoreMiniLevel = 0; // Обнуляем набранные очки подуровня
		_scoreLine.ScoreGuaranteed = 0; // Обнуляем гарантированные очки
		// The current throw is rebuilt from zero each call, so repeated refreshes never double
		// count.
		_scoreLine.MinilevelScoreArray[_scoreLine.CurrentAddingMinilevel] = 0;
		for(int i = 0; i < ComboLineScore.Count; i++) // Пробегаем по всем комбинациям и выводим очки со всех комбинаций
		{
			_scoreLine.MinilevelScoreArray[_scoreLine.CurrentAddingMinilevel] += ComboLineScore[i]; // Добавялем в массив новый результат
			if(ComboLineScore[i] != 0) // Если результат не равен нулю, выводим его
				ComboLineScoreText[i].Text = ComboLineScore[i].ToString(); // И отображаем на экране
			else
				ComboLineScoreText[i].Text = string.Empty; // Иначе отображаем пустоту, чтобы не было рассинхронизации с реальным раскладом кубиков
		}

		// Sums every throw up to the current one. Example: throws 150, 200, 50 give 400.
		for(int i = 0; i <= _scoreLine.CurrentAddingMinilevel; i++) // Уже пробегаем по массиву очков для подуровня
		{
			_scoreLine.ScoreMiniLevel += _scoreLine.MinilevelScoreArray[i]; // И добавляем результаты всем очкам в массиве
			_scoreLine.ScoreGuaranteed += _scoreLine.GuaranteedScoreArray[i];
		}

		ActiveScoreLine.MinilevelScore.Text = _scoreLine.ScoreMiniLevel.ToString(); // Отображаем все набранные очки в подуровне
		if(_scoreLine.ScoreGuaranteed != 0) // Если гарантированные очки не равны нулю, то отображаем их
		{
			ActiveScoreLine.GuaranteedPicture.SetActiveRecursively(true);
			// Positive values get a "+", and negative ones show their own minus, for example
			// "+300" or "-50".
			ActiveScoreLine.GuaranteedScore.Text = (_scoreLine.ScoreGuaranteed > 0 ? "+" : string.Empty) + _scoreLine.ScoreGuaranteed.ToString();
		}
		else
		{
			ActiveScoreLine.GuaranteedPicture.SetActiveRecursively(false);
			ActiveScoreLine.GuaranteedScore.Text = string.Empty;
		}

		// Recomputed over all lines rather than incremented, so earlier levels stay in the total.
		Score = 0;
		for(int i = 0; i < ScoreLines.Count; i++) // Пробегаем и добавляем очки ВСЕХ подуровней
		{
			Score += ScoreLines[i].ScoreMiniLevel + ScoreLines[i].ScoreGuaranteed;
		}
		ScoreText.Text = Score.ToString(); // Отображаем их
	}

	// Вызывается, когда кубики раскладываются в лох, так называемый Farkle
	/// <summary>
	/// Вызывается, когда проиграли
	/// </summary>
	public void SetLohScore()
	{
		ScoreLine _scoreLine = ScoreLines[Minilevel];
		// Сбрасываем все очки, что были набраны и отображем только гаранированные
		_scoreLine.MinilevelScoreArray.Clear();
		ActiveScoreLine.MinilevelScore.Text = "Farkle";
		_scoreLine.ScoreMiniLevel = 0;
		_scoreLine.ScoreGuaranteed = 0;
		for(int i = 0; i < _scoreLine.GuaranteedScoreArray.Count; i++)
		{
			_scoreLine.ScoreGuaranteed += _scoreLine.GuaranteedScoreArray[i];
		}
		if(_scoreLine.ScoreGuaranteed != 0)
		{
			ActiveScoreLine.GuaranteedPicture.SetActiveRecursively(true);
			ActiveScoreLine.GuaranteedScore.Text = (_scoreLine.ScoreGuaranteed > 0 ? "+" : string.Empty) + _scoreLine.ScoreGuaranteed.ToString();
		}
		else
		{
			ActiveScoreLine.GuaranteedPicture.SetActiveRecursively(false);
			ActiveScoreLine.GuaranteedScore.Text = string.Empty;
		}
		
		Score = 0;
		for(int i = 0; i < ScoreLines.Count; i++) // Пробегаем и добавляем все очки ВСЕХ подуровней
		{
			Score += ScoreLines[i].ScoreMiniLevel + ScoreLines[i].ScoreGuaranteed;
		}
		ScoreText.Text = Score.ToString();
	}
	
}
