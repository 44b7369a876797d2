using System.Collections.Generic;
using UnityEngine;
using Drasania.Net;

#if UNITY_ANDROID
using System;
using Unibill.Android;
#endif

public class PurchaseReceipt {

  public Purchases.Store store { get; private set; }
  
  public string unibillReceipt { get; private set; }
  public string googleReceipt { get; private set; }
  public string googleSignature { get; private set; }

  private PurchaseReceipt(Purchases.Store store) {
    this.store = store;
  }

  public PurchaseReceipt(Purchases.Store store, string unibillReceipt) {
    this.store = store;
    this.unibillReceipt = unibillReceipt;
    
    switch (store) {
      case Purchases.Store.Apple:
        ReadAppleReceipt(unibillReceipt);
        break;
      case Purchases.Store.Google:
        ReadGoogleReceipt(unibillReceipt);
        break;
      case Purchases.Store.Amazon:
        ReadAmazonReceipt(unibillReceipt);
        break;
    }
  }

  private void ReadAppleReceipt(string unibillReceipt) {
    // No Apple receipts in this game.
  }

  private void ReadGoogleReceipt(string unibillReceipt) {
    try {
      Dictionary<string, object> dict = (Dictionary<string, object>) JSON.DeserializeString(unibillReceipt);
      string json = dict.GetRequiredValue<string>("json");
      string signature = dict.GetRequiredValue<string>("signature");
      
      googleReceipt = json;
      googleSignature = signature;
    } catch (System.Exception e) {
      Debug.LogException(e);
    }
  }

  private void ReadAmazonReceipt(string unibillReceipt) {
    // No Amazon receipts in this game.
  }
}
