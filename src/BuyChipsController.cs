/*
 * Lets the player choose one of five chip packs and buy it. The Set_ methods store the choice in
 * BuyNumber, and BuyChips turns that number into a store product identifier, passes it to the
 * purchase controller and destroys the window.
 */
using UnityEngine;

public class BuyChipsController : MonoBehaviour
{
	public int BuyNumber;
	
	void Start() 
	{
		// The choice resets to the first pack, and OnClose becomes the back action, so going back
		// closes the window.
		BuyNumber = 0;
		Controllers.director.SetBackState(gameObject, "OnClose");
	}
	
	void Update()
	{
	
	}
	
	public void BuyChips() 
	{
		Debug.Log(BuyNumber);
		string itemIdentifier = string.Empty;
		// BuyNumber 0 to 4 selects a pack; any other value matches no case and leaves the
		// identifier empty.
		switch(BuyNumber) { 
		case 0:
			itemIdentifier = "com.branolin.mafiaFarkle.hundredChips";
			break;
		case 1:
			itemIdentifier = "com.branolin.mafiaFarkle.3hundredchips";
			break;
		case 2:
			itemIdentifier = "com.branolin.mafiaFarkle.thousandchips";
			break;
		case 3:
			itemIdentifier = "com.branolin.mafiaFarkle.3thousandchips";
			break;
		case 4:
			itemIdentifier = "com.branolin.mafiaFarkle.manychips";
			break;
		}
		Controllers.skuniversalController.BuyItem(itemIdentifier, false);
		Destroy(gameObject);
	}
	
	public void OnClose() 
	{
		Controllers.soundController.PlaySound((int)Sounds.ON_BUTTON_CLICK);
		Destroy(gameObject);
	}
	
	public void Set_0() {
		BuyNumber = 0;
	}
	
	public void Set_1() {
		BuyNumber = 1;
	}
	
	public void Set_2() {
		BuyNumber = 2;
	}
	
	public void Set_3() {
		BuyNumber = 3;
	}
	
	public void Set_4() {
		BuyNumber = 4;
	}
}
