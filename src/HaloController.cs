using UnityEngine;

// The halo over the die under the pointer
public class HaloController : MonoBehaviour
{
	public GameObject DeskHalo;
	public GameObject ComboLineHalo;
	public int Activation = 0;			// 0 hidden, 1 over a die on the desk, 2 over a die on a combo line

	public void ShowHalo(bool _onDesk)
	{
		Activation = _onDesk ? 1 : 2;
		DeskHalo.SetActiveRecursively(_onDesk);
		ComboLineHalo.SetActiveRecursively(!_onDesk);
	}

	public void HideHalo()
	{
		Activation = 0;
		DeskHalo.SetActiveRecursively(false);
		ComboLineHalo.SetActiveRecursively(false);
	}
}
