using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Shows at most one step popup at a time. TrainingStep can move to -1 or Steps.Count, where
/// nothing is shown.
/// </summary>
public class TrainingController : MonoBehaviour
{
	public List<GameObject> Steps; // Тренировочные объекты с подсказками в попапе
	public int TrainingStep = 0;	// Текущий шаг тренировки

	void Start()
	{
		foreach(GameObject obj in Steps)
			obj.SetActiveRecursively(false);
		StartTraining();
	}

	void Update()
	{

	}

	/// <summary>
	/// Стартануть тренировку
	/// </summary>
	public void StartTraining() // Старт тренировки, обнулить шаг, включить первый
	{
		TrainingStep = 0;
		// Steps must not be empty.
		Steps[TrainingStep].SetActiveRecursively(true);
	}

	/// <summary>
	/// Показать тренировочный шаг
	/// </summary>
	/// <param name="_step">Шаг</param>
	public void ShowStep(int _step)
	{
		if(TrainingStep >= 0 && TrainingStep < Steps.Count)
			Steps[TrainingStep].SetActiveRecursively(false);
		TrainingStep = _step;
		// _step is not range-checked and must be a valid index.
		Steps[TrainingStep].SetActiveRecursively(true);
	}

	/// <summary>
	/// Показать следующий шаг
	/// </summary>
	public void NextStep()
	{
		if(TrainingStep >= 0 && TrainingStep < Steps.Count)
			Steps[TrainingStep].SetActiveRecursively(false);
		// Past the last step nothing is shown. A following PreviousStep shows the last step again.
		TrainingStep++;
		if(TrainingStep < Steps.Count)
			Steps[TrainingStep].SetActiveRecursively(true);
	}

	/// <summary>
	/// Показать предыдущий шаг
	/// </summary>
	public void PreviousStep()
	{
		if(TrainingStep >= 0 && TrainingStep < Steps.Count)
			Steps[TrainingStep].SetActiveRecursively(false);
		TrainingStep--;
		if(TrainingStep >= 0 && TrainingStep < Steps.Count)
			Steps[TrainingStep].SetActiveRecursively(true);
	}
	
	/// <summary>
	/// Скрыть шаг тренировочный
	/// </summary>
	public void HideTrainingStep()
	{
		if(TrainingStep >= 0 && TrainingStep < Steps.Count)
			Steps[TrainingStep].SetActiveRecursively(false);
	}
}
