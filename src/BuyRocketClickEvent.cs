/*
 * Click handler that either buys a gift or maps a rocket count to a product id and passes that id
 * to RecvAndroidMessage.
 */
using UnityEngine;

public class BuyRocketClickEvent : MonoBehaviour {
    public int BuyRocketsNumber;
	public bool isBuyGift;

    public void OnClick()
    {
		if(isBuyGift){
			RecvAndroidMessage.BuyGift();
		}else{
	        string productIdString = string.Empty;
	        // Only 20, 80 and 500 have ids; any other count leaves productIdString empty, and the
	        // empty id is still passed to BuyRocket.
	        switch (BuyRocketsNumber)
	        {
	            case 20 :
		            productIdString = "rocket20";
	                break;
		    	case 80 :
		            productIdString = "rocket80";
		        	break;
				case 500 :
		            productIdString = "rocket500";
	                break;
	        }
		    RecvAndroidMessage.BuyRocket(null,productIdString);
		}
    }
}
