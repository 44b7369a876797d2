/*
 * Drives a purchase-apply activity while the component lives. Update polls the premium jam and the
 * activity each frame. The activity's success or finish callback ends in OnFinish, which destroys
 * the object.
 */
using System;

using UnityEngine;

using Drasania.Net;
using static Drasania.Net.PremiumJam;

class GiftPremiumApplier : MonoBehaviour {
    PurchaseApplyActivity applyActivity;

    public static void Create(PurchaseListener listener) {
    }

    void Init(PurchaseListener listener) {
        this.applyActivity = new PurchaseApplyActivity(listener, this.OnSuccess, OnFinish);
        this.applyActivity.Show();
    }

    void Update() {
        TurboNet.instance.jamManager.premiumJam.Poll();

        if(this.applyActivity != null) {
            this.applyActivity.Poll();
        }
    }

    /// <summary>
    /// With no cached round the object is destroyed at once; otherwise it is destroyed only after
    /// the alert is dismissed.
    /// </summary>
    void OnSuccess() {
        this.applyActivity = null;

        JamRound jamRound = TurboNet.instance.jamManager.cachedJamRound.Get();
        if(jamRound == null) {
            this.OnFinish();
        } else {
            Alert.Show(null, "You now have " + jamRound.premiumRoundsLeft + " premium weeks!", Alert.Type.Ok, (MessagePopup popup, string action) => {
                this.OnFinish();
            });
        }
    }

    void OnFinish() {
        this.applyActivity = null;
        Destroy(this.gameObject);
    }
}
