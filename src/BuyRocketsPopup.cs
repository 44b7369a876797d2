/*
 * Popup that lists three rocket packs, fills in their store prices and discount badges, and starts
 * rocket purchases. Awake sets default text through Init, and a caller may call Init again before
 * Start to choose the refill wording and record the source menu. Start pairs each pack with its
 * label slots and requests the purchasable items from the Purchases singleton. When the items
 * arrive, the prices are written into the labels and used to compute discounts against the small
 * pack. A successful purchase refreshes the rocket count label and shows it in an alert.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class BuyRocketsPopup : Popup {
  [SerializeField]
  private UILabel numRockets;
  [SerializeField]
  private UILabel[] packageNumRockets;
  [SerializeField]
  private UILabel[] pricePackages;
  [SerializeField]
  private UILabel[] discounts;

  [SerializeField]
  private UILabel title;
  [SerializeField]
  private UILabel desc;
  [SerializeField]
  private UILabel refillDesc;

  private Purchases.ItemRetriever purchaseRetriever;
  /// <summary>
  /// Local prices by pack index. They stay 0 until the item request succeeds, and the discount code
  /// depends on that.
  /// </summary>
  private decimal[] prices = new decimal[3];
  private RocketButton[] rocketButtons = new RocketButton[3];
  private string openedFromMenu;
  private Dictionary<string, string> analyticsPayload;

  private class RocketButton {
    public GameABTests.RocketPack pack;
    public UILabel priceLabel;
    public UILabel numRocketsLabel;
    public UILabel discountLabel;

    public RocketButton(GameABTests.RocketPack pack, UILabel priceLabel,
                        UILabel numRocketsLabel, UILabel discountLabel) {
      this.pack = new GameABTests.RocketPack(pack);
      this.priceLabel = priceLabel;
      this.numRocketsLabel = numRocketsLabel;
      this.discountLabel = discountLabel;
    }
  }

  /// <summary>
  /// Sets default wording so the popup is usable even if no caller runs Init.
  /// </summary>
  protected void Awake() {
    Init(false, null);
  }

  protected override void Start() {
    base.Start();
    UpdateNumRockets();
    // Blank the price labels until store prices arrive. If the request fails, they stay blank.
    pricePackages[0].text = string.Empty;
    pricePackages[1].text = string.Empty;
    pricePackages[2].text = string.Empty;
    for (int i = 0; i < rocketButtons.Length; i++) {
      GameABTests.RocketPack pack;
      switch (i) {
        case 0:
          pack = GameABTests.rocketPackSmall;
          break;
        case 1:
          pack = GameABTests.rocketPackMedium;
          break;
        default:
          pack = GameABTests.rocketPackLarge;
          break;
      }
      RocketButton b =
          new RocketButton(pack, pricePackages[i], packageNumRockets[i],
                           discounts[i]);
      // Registers each pack's rocket count under its purchase id with Purchases before any
      // purchase can start.
      MonoSingleton<Purchases>.instance.SetRocketPurchaseCount(
          b.pack.purchaseId, b.pack.numRockets);
      rocketButtons[i] = b;
    }
    purchaseRetriever = MonoSingleton<Purchases>.instance.GetAllPurchasableItems(
        /* onSuccess= */(items) => {
          foreach (var item in items) {
            for (int c = 0; c < rocketButtons.Length; c++) {
              RocketButton button = rocketButtons[c];
              // Items are matched to buttons by id, so any item whose id matches no pack is
              // ignored.
              if (button.pack.purchaseId == item.Id) {
                button.priceLabel.text = item.GetPriceString();
                prices[c] = item.priceInLocalCurrency;
              }
            }
          }
          UpdateDiscountLabels();
        }, /* onFailure= */() => {});
  }

  /// <summary>
  /// Each larger pack's price is compared with what its rockets would cost at the small pack's
  /// per-rocket rate. For example, with 20 rockets for 1.00 and 80 rockets for 3.00, the rate is
  /// 0.05, the baseline is 4.00, and the label shows "-25%".
  /// </summary>
  private void UpdateDiscountLabels() {
    try {
      float small = Convert.ToSingle(prices[0]);
      float smallPerRocket = small / rocketButtons[0].pack.numRockets;
      for (int i = 1; i < rocketButtons.Length; i++) {
        float largerPricePerRocket = Convert.ToSingle(prices[i]);
        float largerPackPartial =
            smallPerRocket * rocketButtons[i].pack.numRockets;
        float discount =
            (largerPricePerRocket - largerPackPartial) / largerPackPartial * 100;
        // If the small price is still 0, the baseline is 0 and the result is NaN or infinite. That
        // case goes to the catch block, which hides every discount badge.
        if (float.IsNaN(discount) || float.IsInfinity(discount)) {
          throw new System.Exception("There's no such thing as free rockets");
        }
        rocketButtons[i].discountLabel.text = "" + Mathf.RoundToInt(discount) + "%";
        // The badge shown is the label's parent object, not the label itself.
        rocketButtons[i].discountLabel.transform.parent.gameObject.SetActive(
            true);
      }
    } catch (Exception e) {
      // The exception is logged only when the debug free-purchase setting is off.
      if (!DebugSettings.instance.freeInAppPurchases) {
        Debug.LogException(e);
      }
      for (int i = 1; i < rocketButtons.Length; i++) {
        rocketButtons[i].discountLabel.transform.parent.gameObject.SetActive(
            false);
      }
    }
  }

  /// <summary>
  /// Only non-empty A/B-test strings replace the text. Otherwise the label keeps its current text.
  /// </summary>
  public void Init(bool showRefillDescription,
                   string openedFromMenu,
                   Dictionary<string, string> analyticsPayload = null) {
    this.openedFromMenu = openedFromMenu;
    this.analyticsPayload = analyticsPayload;

    desc.gameObject.SetActive(!showRefillDescription);
    refillDesc.gameObject.SetActive(showRefillDescription);
    if (showRefillDescription) {
      if (!string.IsNullOrEmpty(GameABTests.rocketPopupRefillText)) {
        refillDesc.text = GameABTests.rocketPopupRefillText;
      }
      if (!string.IsNullOrEmpty(GameABTests.rocketPopupRefillTitle)) {
        title.text = GameABTests.rocketPopupRefillTitle;
      }
    } else {
      if (!string.IsNullOrEmpty(GameABTests.rocketPopupText)) {
        desc.text = GameABTests.rocketPopupText;
      }
      if (!string.IsNullOrEmpty(GameABTests.rocketPopupTitle)) {
        title.text = GameABTests.rocketPopupTitle;
      }
    }
  }

  private void OnClickBuyPackage1() {
    RecvAndroidMessage.BuyRocket(this, "rocket20");
  }

  private void OnClickBuyPackage2() {
    RecvAndroidMessage.BuyRocket(this, "rocket80");
  }

  private void OnClickBuyPackage3() {
    RecvAndroidMessage.BuyRocket(this, "rocket500");
  }

  /// <summary>
  /// A cancelled purchase does nothing. A failed one shows the shared failure alert.
  /// </summary>
  public void BuyRockets(string purchaseId) {
    Debug.Log("purchaseID = " + purchaseId);
    MonoSingleton<Purchases>.instance.InitiatePurchase(
        purchaseId,
        /* onSuccess= */(item) => {
            UpdateNumRockets();
            ShowRocketCount();
        },
        /* onCancel= */(item) => {},
        /* onFailure= */(item) => {
            MonoSingleton<Purchases>.instance.ShowPurchaseFailedAlert();
        });
  }

  /// <summary>
  /// Opens the buy popup only when the message popup reports that exact action label, and tags it
  /// with a fixed source-menu value.
  /// </summary>
  public static void DoYouWannaBuyRocketsPopupDelegate(MessagePopup popup, string action) {
    PopupSystem popupSystem = MonoSingleton<PopupSystem>.instance;
    if (action == "是") {
      BuyRocketsPopup buyRocketsPopup =
          popupSystem.CreatePopup<BuyRocketsPopup>("BuyRockets");
      buyRocketsPopup.Init(showRefillDescription: false,
          openedFromMenu: "having_a_hard_time");
      popupSystem.Push(buyRocketsPopup);
    }
  }

  public void ShowRocketCount() {
    Alert.Show(BuildHumanReadableRocketString(
          MonoSingleton<Purchases>.instance.GetNumberOfAvailableRockets()) + "!",
        Alert.Type.Ok, (Alert.Delegate)null);
  }

  private string BuildHumanReadableRocketString(long numberOfRockets) {
    // Zero gets its own message. Any other count, including a negative one, uses the formatted
    // sentence.
    if (numberOfRockets == 0) {
      return "你没有任何火箭";
    }
    
    StringBuilder sb = new StringBuilder();
    sb.AppendFormat("你拥有 {0} 个火箭", numberOfRockets);
    return sb.ToString();
  }

  public void UpdateNumRockets() {
    numRockets.text = BuildHumanReadableRocketString(
        MonoSingleton<Purchases>.instance.GetNumberOfAvailableRockets());
  }

  protected override void Update() {
    base.Update();
  }
}
