using UnityEngine;

/// <summary>
/// Shows one player's avatar and chips, plus multiplayer stats when SetMultiData is used.
/// </summary>
public class PlayerController : MonoBehaviour
{
	public Texture Avatar;					// Текстура аватара игрока
	public Vector2 MaxAvatarSize;			// Макисмальный размер аватара (чтобы не заходил в окно игры и оставался целым)
	public int ChipsCount;					// Кол-во фишек игрока
	public MeshRenderer PlayerRenderer;		// Ссылка на MeshRenderer компонент двигающегося влево вправо объекта игрока
	public SpriteText Chips;				// Текстовое поле кол-ва фишек
	public SpriteText Score;				// Текстовое поле набранных очков
	public SpriteText Wins;					// Текстовое поле с кол-вом побед в Multiplayer
	public SpriteText Lose;					// Текстовое поле с кол-вом проигрышей в Multiplayer
	public SpriteText Rating;				// Текстовое поле с рейтингом в Multiplayer
	public SpriteText Name;					// Текстовое поле с именем игрока в Multiplayer

	void Start()
	{

	}


	void Update()
	{

	}
	
	/// <summary>
	/// Проинициализировать основные данные игрока (для Singleplayer)
	/// </summary>
	/// <param name="_avatar">Текстура аватара</param>
	/// <param name="_chips">Кол-во фишек игрока</param>
	public void SetData(Texture _avatar, int _chips = 0)
	{
		Avatar = _avatar;
		PlayerRenderer.material.mainTexture = Avatar;

		// Задает размер аватара в окне вывода на основе его размеров и максимально возможных ограничений (MaxAvatarSize)
		Vector2 _size = new Vector2(Avatar.width, Avatar.height) / 10.0f;
		// Size starts at texture pixels divided by 10 and is shrunk to fit MaxAvatarSize with
		// aspect kept. Example: 512x256 gives 51.2x25.6; with a 20x20 limit the width clamp gives
		// 20x10.
		if(_size.x > MaxAvatarSize.x)
		{
			_size.y *= MaxAvatarSize.x / _size.x;
			_size.x = MaxAvatarSize.x;
		}

		// Runs after the width clamp, so the result fits both limits.
		if(_size.y > MaxAvatarSize.y)
		{
			_size.x *= MaxAvatarSize.y / _size.y;
			_size.y = MaxAvatarSize.y;
		}

		PlayerRenderer.gameObject.transform.localScale = new Vector3(_size.x, _size.y, 1.0f);

		ChipsCount = _chips; // Задаем фишки
		if(Chips != null) // Проверяем на элементе Chips (убрали число фишек у оппонента для соревнования в играх)
		{
			if(_chips == 0) // Если фишек не дано, значит для соревнования и выводим ??? но сохраняем на самом деле 0 для проверки, когда будем заканчивать соревнование
				Chips.Text = "???";
			else
				Chips.Text = _chips.ToString();
		}

	}
	
	/// <summary>
	/// Проинициализировать основные данные игрока на время Multiplayer игры
	/// </summary>
	/// <param name="_name">Имя игрока</param>
	/// <param name="_score">Набранное кол-во очков в соревновании</param>
	/// <param name="_wins">Кол-во побед</param>
	/// <param name="_rating">Рейтинг</param>
	public void SetMultiData(string _name, int _score, int _wins, int _rating)
	{
		// All five text fields must be assigned. Unlike Chips, nothing here checks for null.
		Name.Text = _name;
		Score.Text = _score.ToString();
		Wins.Text = _wins.ToString();
		Rating.Text = _rating.ToString();
		// Losses are not passed in and are shown as the gap between rating and wins. Example:
		// rating 10, wins 4 shows 6.
		Lose.Text = (Mathf.Abs(_rating - _wins)).ToString();
	}
}
