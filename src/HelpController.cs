/*
 * Paged help viewer: two parallel arrays of page objects are shown one index at a time, the arrows
 * stop at either end, and closing hands control back to Director.
 */
using UnityEngine;

public class HelpController : MonoBehaviour {
  public GameObject[] bcgrds;
  public GameObject[] bcgrds2;
  public UIButton leftB, rightB;
  [SerializeField]
  private int currSlide = 0;
  
  void Start()
  {
    Controllers.helpController = this;
  }

  /// <summary>
  /// Each call re-arms Escape to CloseClick. bcgrds2 must be at least as long as bcgrds, because
  /// the loop indexes both. For example, with 5 pages, ScreenNumber 4 disables the right arrow.
  /// </summary>
  public void ShowHelp(int ScreenNumber)
  {
    currSlide = ScreenNumber;
    leftB.controlIsEnabled =  ScreenNumber == 0 ? false : true;
    rightB.controlIsEnabled = ScreenNumber == bcgrds.Length-1 ? false : true;
    for (int i = 0; i < bcgrds.Length; i++)
    {
      if (i == ScreenNumber)
      {
        bcgrds[i].active = true;
        bcgrds2[i].active = true;
      }
      else
      {     
        bcgrds[i].active = false;
        bcgrds2[i].active = false;
      }
    }

    Controllers.director.SetBackState(gameObject, "CloseClick");
  }
  public void toRight()
  {
    // Stays on the last page instead of wrapping; toLeft likewise stays on page 0.
    currSlide = currSlide == bcgrds.Length - 1? bcgrds.Length - 1: currSlide + 1;
    ShowHelp(currSlide);
  }

  public void toLeft()
  {
    currSlide = currSlide == 0? 0: currSlide - 1;
    ShowHelp(currSlide);
  }

  public void CloseClick()
  {
    Controllers.director.PopBackState();
    Controllers.director.HelpClose();
  }
}
