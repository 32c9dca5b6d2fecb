/*
 * Registers itself in Awake and listens to the billing plug-in's success and failure events until
 * OnDestroy. BuyItem starts a purchase. A success grants chips, bonus levels or a VIP level
 * according to the product id, and a failure shows the plug-in's message as an error.
 */
using UnityEngine;

// Purchases through the billing plug-in; a paid purchase grants its product
public class StoreKitUniversalController : MonoBehaviour
{
	void Awake()
	{
		Controllers.skuniversalController = this;
		BillingAndroid.purchaseSucceededEvent += PurchaseOK;
		BillingAndroid.purchaseFailedEvent += PurchaseFailed;
	}

	void OnDestroy()
	{
		BillingAndroid.purchaseSucceededEvent -= PurchaseOK;
		BillingAndroid.purchaseFailedEvent -= PurchaseFailed;
	}

	public void BuyItem(string _productId, bool _restore)
	{
		Debug.Log("[Store] buying " + _productId);
		BillingAndroid.purchaseProduct(_productId);
	}

	void PurchaseFailed(string _productId, string _error)
	{
		Controllers.director.ShowError(_error, "Purchase Error");
	}

	public void PurchaseOK(string _productId)
	{
		Debug.Log("[Store] purchased " + _productId);
		// Only the text after the last dot is matched, and the match is case-sensitive. For
		// a.b.hundredChips the key is hundredChips, which gives 100 chips. An id with no dot is
		// matched whole, and an unknown id grants nothing.
		switch(_productId.Substring(_productId.LastIndexOf('.') + 1)) {
		case "hundredChips":
			Controllers.director.UpdateChips(100);
			break;
		case "3hundredchips":
			Controllers.director.UpdateChips(300);
			break;
		case "thousandchips":
			Controllers.director.UpdateChips(1000);
			break;
		case "3thousandchips":
			Controllers.director.UpdateChips(3000);
			break;
		case "manychips":
			Controllers.director.UpdateChips(10000);
			break;
		case "onebonuslevel":
			Controllers.buyRounsController.OnBuy(1);
			break;
		case "twobonuslevels":
			Controllers.buyRounsController.OnBuy(2);
			break;
		case "threebonuslevels":
			Controllers.buyRounsController.OnBuy(3);
			break;
		case "vipsilver":
			Controllers.director.ChangeSubscribe(ServerClasses.SubscribeType.Silver);
			break;
		case "vipgold":
			Controllers.director.ChangeSubscribe(ServerClasses.SubscribeType.Gold);
			break;
		case "vipplatinum":
			Controllers.director.ChangeSubscribe(ServerClasses.SubscribeType.Platinum);
			break;
		}
	}
}
