/*
 * Offers three bonus-level purchases, and each button sends its own product identifier to the
 * purchase controller. Start publishes this instance in Controllers and makes No the back action.
 * No plays a click, pops that back state and calls OnBack, which is invoked with no null check.
 */
using UnityEngine;

public class BuyRoundsController : MonoBehaviour
{
	public GameCallbackInt OnBuy;
	public GameCallback OnBack;

	// Use this for initialization
	void Start () 
	{
		Controllers.buyRounsController = this;
		
		Controllers.director.SetBackState(gameObject, "No");
	}
	
	// Update is called once per frame
	void Update () 
	{
		
	}
	
	public void Buy_1() 
	{
		Controllers.skuniversalController.BuyItem("com.branolin.mafiaFarkle.onebonuslevel", false);
	}
	
	public void Buy_2() 
	{
		Controllers.skuniversalController.BuyItem("com.branolin.mafiaFarkle.twobonuslevels", false);
	}
	
	public void Buy_3() 
	{
		Controllers.skuniversalController.BuyItem("com.branolin.mafiaFarkle.threebonuslevels", false);
	}
	
	public void No() 
	{
		Controllers.soundController.PlaySound((int)Sounds.ON_BUTTON_CLICK);
		
		Controllers.director.PopBackState();
		OnBack();
	}
}
