/*
 * Offers one customize item for purchase and shows its store price. Show calls Init, which stores
 * the callbacks, derives the store id from the key and shows only the matching item object. Start
 * begins the price lookup, and Update polls the retriever every frame so its callbacks can fire.
 * Buying runs the store flow; on success onPurchaseComplete runs and the popup closes. Backing out
 * runs onPurchaseCancel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BuyCustomizeItemPopup : Popup
{
    [SerializeField]
    private UILabel                   priceLabel;

    [SerializeField]
    private List<GameObject>          items;

    private Purchases.ItemRetriever   purchaseRetriever;
    private string purchaseKey;
    private string purchaseId;

    public Action onPurchaseComplete;
    public Action onPurchaseCancel;

    public static BuyCustomizeItemPopup Show( string itemName, string purchaseKey, Action onPurchaseComplete = null, Action onPurchaseCancel = null )
    {
        PopupSystem popupMenu = MonoSingleton<PopupSystem>.instance;

        BuyCustomizeItemPopup buyCustomizeItemPopup = popupMenu.CreatePopup<BuyCustomizeItemPopup>("BuyCustomizeItemPopup");
        buyCustomizeItemPopup.Init(itemName, purchaseKey, onPurchaseComplete, onPurchaseCancel);
        popupMenu.Push(buyCustomizeItemPopup);

        return buyCustomizeItemPopup;
    }

    public void Init( string itemName, string purchaseKey, Action onPurchaseComplete, Action onPurchaseCancel)
    {
        this.onPurchaseComplete = onPurchaseComplete;
        this.onPurchaseCancel = onPurchaseCancel;
        Debug.Log(purchaseKey);
        this.purchaseKey = purchaseKey;
        // The store id comes from purchaseKey; GetPrice and OnClickBuy both use only this id.
        this.purchaseId = PurchaseId.GetCustomizeItemPurchaseId(purchaseKey);
        
        // The price stays blank until the store lookup succeeds.
        priceLabel.text = string.Empty;

        for ( int i = 0 ; i < items.Count ; i++ )
        {
            // Only the child whose GameObject name equals itemName stays active; if no name
            // matches, no item is shown.
            items[i].SetActive(itemName == (items[i]).name);
            Debug.Log(itemName);
        }
    }

    protected override void Start()
    {
        base.Start();
        GetPrice();
    }

    private void GetPrice()
    {
            // On success the label shows this item's price; if the item is not found it stays
            // blank. On failure GetPrice is called again by name after 0.1 seconds and keeps
            // retrying until the lookup succeeds.
            purchaseRetriever = MonoSingleton<Purchases>.instance.GetAllPurchasableItems( (items) =>
            {
                PurchasableItem item = MonoSingleton<Purchases>.instance.GetPurchasableItem(purchaseId);
                if ( item != null )
                {
                    priceLabel.text = item.GetPriceString();
                }
            }, () => { Invoke("GetPrice", 0.1f); });
    }

    private void OnClickBuy()
    {
        MonoSingleton<Purchases>.instance.InitiatePurchase(
            purchaseId,
            ( item ) =>
            {
                // The completion callback runs before the pop, while this popup is still on the
                // stack.
                if ( onPurchaseComplete != null )
                {
                    onPurchaseComplete();
                }
                MonoSingleton<PopupSystem>.instance.Pop();
            },
            ( item ) =>
            {
            },
            ( item ) =>
            {
                // On failure only an alert is shown; the popup stays open so the player can try
                // again. The cancel callback above does nothing.
                MonoSingleton<Purchases>.instance.ShowPurchaseFailedAlert();
            }
        );
    }

    /// <summary>
    /// The back button goes through DoBack so that onPurchaseCancel fires.
    /// </summary>
    protected override void OnClickBack()
    {
        DoBack();
    }

    protected override void DoBack()
    {
        if ( onPurchaseCancel != null )
        {
            onPurchaseCancel();
        }
       
        base.DoBack();
    }

    protected override void Update()
    {
        base.Update();
        // Start runs before the first Update, so the retriever is set by this point.
        purchaseRetriever.Poll();
    }
}
