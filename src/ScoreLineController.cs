using UnityEngine;

/// <summary>
/// One row of the pooled score list.
/// </summary>
public class ScoreLineController : MonoBehaviour
{
	public SpriteText MinilevelNumber;	// Отображает число подуровня...так, для того чтобы было видно какого уровня очки
	public SpriteText MinilevelScore;	// Отображает очки на данном подуровне
	public SpriteText GuaranteedScore;	// Отображает гарантированные очки
	public GameObject GuaranteedPicture;// Картинка сзади, которая отображает что у нас гарантированные очки

	void Start()
	{

	}
	
	
	void Update()
	{

	}
	
	// При активации элемента
	void OnEnable()
	{
		// Проверяем и убираем гарантированные очки, если они не нужны
		if(string.IsNullOrEmpty(GuaranteedScore.Text))
		{
			// Pooled rows get re-enabled, and the picture is restored from the text alone.
			// GuaranteedScore.Text must therefore be empty whenever there are no guaranteed
			// points.
			GuaranteedPicture.SetActiveRecursively(false);
		}
		else
		{
			GuaranteedPicture.SetActiveRecursively(true);
		}
	}
}
