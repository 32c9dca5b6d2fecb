using UnityEngine;
using System.Collections;

// The banner of the main menu: asks the game server which banner this player gets
public class BannerCustomLoader : MonoBehaviour
{
	public MeshRenderer Picture;
	public GameObject Content;		// The banner with its button, hidden while there is none
	public string linkURL;
	public bool HasBeenShowed;
	public bool ConfirmedToDisable;

	public void LoadNewOne()
	{
		StartCoroutine(Load());
	}

	IEnumerator Load()
	{
		string uid = Controllers.PLController != null && Controllers.PLController.Me != null ? Controllers.PLController.Me.uid.ToString() : string.Empty;
		WWW req = new WWW(Controllers.ServerAddress + "farkle.php?m=9&uid=" + uid);
		yield return req;
		string[] banner = req.text.Split(',');
		if(string.IsNullOrEmpty(req.error) && banner.Length == 2)
		{
			WWW pic = new WWW(banner[0]);
			yield return pic;
			Picture.material.mainTexture = pic.texture;
			linkURL = banner[1];
			HasBeenShowed = true;
			ConfirmedToDisable = false;
			Content.SetActiveRecursively(true);
		}
		else
		{
			ConfirmedToDisable = true;
			Content.SetActiveRecursively(false);
		}
	}
}
