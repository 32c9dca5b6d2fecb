using UnityEngine;

// A message (error) window; while it is open, Escape closes it
public class MessageController : MonoBehaviour
{
	public SpriteText MessageText;
	public SpriteText CaptionText;

	private GameCallback onClose;

	void Start()
	{
		Controllers.director.SetBackState(gameObject, "Close");
	}

	public void CreateWindow(string _message, string _caption, GameCallback _onClose)
	{
		MessageText.Text = _message;
		CaptionText.Text = _caption;
		onClose = _onClose;
	}

	public void Close()
	{
		Controllers.director.PopBackState();
		if(onClose != null)
			onClose();
		Destroy(gameObject);
	}
}
