using UnityEngine;
using System.Collections.Generic;

// A die on the desk or on a combo line
public class CubicController : MonoBehaviour
{
	public int Number;					// The number the die shows
	public int GeneredNumber;			// Order of creation within its throw
	public int PanelPlace;				// Place on the desk (index into PointsOnDesk)
	public int ComboLinePlace;			// Place on the combo line
	public bool IsOnComboLine;
	public MeshRenderer Face;
	public Texture[] StateTextures;		// Looks for the states of SetState
	public int State;

	/// <summary>
	/// 0 on the desk, 1 scoring, 2 not scoring
	/// </summary>
	public void SetState(int _state)
	{
		State = _state;
		Face.material.mainTexture = StateTextures[_state];
	}
}

// The dice that show one number
[System.Serializable]
public class Pair
{
	public int Number;
	public List<CubicController> Cubics;
}

// A combo line: its points and the dice lying on them
[System.Serializable]
public class ComboLinePoints
{
	public List<CubicController> Cubics = new List<CubicController>();
	public List<GameObject> Points = new List<GameObject>();
}
