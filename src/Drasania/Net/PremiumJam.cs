/*
 * Queues premium-round purchases, sends each one to the server on jam/purchasepremiumrounds from
 * Poll, and reports each outcome through that purchase's PurchaseListener. SavePurchase builds the
 * request, credits the local profile at once and returns the listener. Poll resends any purchase
 * that is not in flight once its last request is older than the retry window, and drops a purchase
 * from the queue only when the server reports success. PurchaseApplyActivity wraps a listener with
 * a progress popup; on failure it asks the player whether to keep waiting, and if so it calls
 * RetryNow before the next Poll.
 */
using System;
using System.Collections.Generic;

namespace Drasania.Net
{
    public class PremiumJam : Pollable
    {
        /// <summary>
        /// Minimum gap, in seconds, between requests for the same purchase, passed to
        /// TimeUtil.IsUpToDate in Poll.
        /// </summary>
        private const float RetrySeconds = 10;

        private class Purchase
        {
            public Dictionary<string, object> requestParameters;
            public bool inProgress;
            public PurchaseListener listener = new PurchaseListener();
            /// <summary>
            /// RetryNow restores this same value so that Poll treats the purchase like one that was
            /// never sent.
            /// </summary>
            public DateTime lastRequestTime = DateTime.MinValue;
        }

        public class PurchaseListener : Pollable
        {
            /// <summary>
            /// Set by the request callback in PremiumJam.Poll, and Poll here does nothing until
            /// then. Once done is set, every call to Poll invokes the matching callback again.
            /// </summary>
            internal bool done;
            internal bool success;
            internal ResponseStatus status;
            internal string errorMessage;
            public Action onSuccess;
            public Action<ResponseStatus, string> onFailure;

            public void Poll()
            {
                if (!done) return;

                if (success)
                {
                    if (onSuccess != null) onSuccess();
                }
                else
                {
                    if (onFailure != null) onFailure(status, errorMessage);
                }
            }
        }

        public class PurchaseApplyActivity : Pollable
        {
            private PremiumJam.PurchaseListener listener;
            private bool askingForRetry;
            private bool started;
            private Action onSuccess;
            private Action onFailure;

            public PurchaseApplyActivity(PremiumJam.PurchaseListener listener, Action onSuccess, Action onFailure)
            {
                this.listener = listener;
                this.onSuccess = onSuccess;
                this.onFailure = onFailure;
                // Replaces any callbacks set before, so results reach OnApplySuccess and
                // OnApplyFailure.
                listener.onSuccess = OnApplySuccess;
                listener.onFailure = OnApplyFailure;
            }

            public void Show()
            {
                ActivityPopup.Show("Applying Premium Rounds...", null);
                started = true;
            }

            public void Poll()
            {
                // The listener is not polled while the retry question is open, so the failure it
                // still holds is not reported a second time.
                if (askingForRetry) return;
                listener.Poll();
            }

            private void OnApplySuccess()
            {
                MonoSingleton<PopupSystem>.instance.Pop(null);
                if (onSuccess != null) onSuccess();
            }

            private void OnApplyFailure(ResponseStatus status, string errorMessage)
            {
                // Closes the progress popup opened by Show before the error alert appears.
                MonoSingleton<PopupSystem>.instance.Pop(null);

                askingForRetry = true;
                Alert.ShowError("Your premium rounds couldn't be applied right now. They will automatically be applied as soon as you get an Internet connection. Do you want to wait for them to be applied?", errorMessage, Alert.Type.YesNo, (MessagePopup popup, string action) =>
                {
                    if (action == "是")
                    {
                        PremiumJam premiumJam = MonoSingleton<TurboNet>.instance.jamManager.premiumJam;
                        // RetryNow clears done so the old failure stops firing, and Show reopens
                        // the progress popup for the next attempt.
                        premiumJam.RetryNow(listener);
                        Show();
                    }
                    else
                    {
                        if (onFailure != null) onFailure();
                    }
                    askingForRetry = false;
                });
            }
        }

        private AuthenticatedClient client;
        private CachedJamRound cachedJamRound;
        private List<Purchase> purchases = new List<Purchase>();
        
        public PremiumJam(JamManager jamManager)
        {
            cachedJamRound = jamManager.cachedJamRound;
        }

        /// <summary>
        /// Only the receipt field that matches the store is filled: a Google receipt sets
        /// googleReceipt and leaves the other two null. The profile is credited before the server
        /// confirms anything. Rounds that come with a gift code count as free and the rest as
        /// bought.
        /// </summary>
        public PurchaseListener SavePurchase(long numRounds, PurchaseReceipt receipt, string giftCode)
        {
            PurchasePremiumRoundsRequest req = new PurchasePremiumRoundsRequest();
            // With no receipt the store is None and every receipt field stays null.
            Purchases.Store store = receipt == null ? Purchases.Store.None : receipt.store;
            req.premiumRoundsPurchased = numRounds;
            req.appleReceipt = store == Purchases.Store.Apple ? receipt.unibillReceipt : null;
            req.googleReceipt = store == Purchases.Store.Google ? receipt.unibillReceipt : null;
            req.amazonReceipt = store == Purchases.Store.Amazon ? receipt.unibillReceipt : null;
            req.giftCode = giftCode;
            Purchase purchase = new Purchase();
            purchase.requestParameters = req.ToDictionary();
            purchases.Add(purchase);
            if (giftCode == null)
            {
                MonoSingleton<PrivateProfile>.instance.premiumRoundsBought += numRounds;
            }
            else
            {
                MonoSingleton<PrivateProfile>.instance.premiumRoundsFree += numRounds;
            }
            return purchase.listener;
        }
        
        public void RetryNow(PurchaseListener listener)
        {
            // A listener that succeeded belongs to a purchase that has already been removed from
            // the queue, so there is nothing to retry.
            if (listener.success) return; 

            for (int i = 0; i < purchases.Count; ++i)
            {
                Purchase purchase = purchases[i];
                if (purchase.listener != listener) continue;

                purchase.listener.done = false;
                // A request that is already in flight keeps its timing, and its callback will set
                // done again.
                if (purchase.inProgress) continue;
                purchase.lastRequestTime = DateTime.MinValue;
            }
        }

        public void Poll()
        {
            for (int i = 0; i < purchases.Count; ++i)
            {
                Purchase p = purchases[i];
                if (p.inProgress) continue;
                if (TimeUtil.IsUpToDate(DateTime.UtcNow, p.lastRequestTime, RetrySeconds)) continue;

                // The client is created on the first send and reused for every later request.
                client = client ?? MonoSingleton<TurboNet>.instance.InstantiateAuthenticatedClient();
                p.inProgress = true;
                client.SendRequest(
                    "jam/purchasepremiumrounds",
                    p.requestParameters,
                    (responseData, success, status) =>
                    {
                        p.inProgress = false;
                        p.listener.done = true;
                        p.listener.success = success;
                        p.listener.status = status;
                        if (success)
                        {
                            // Only success removes the purchase. After a failure the purchase
                            // stays queued and is sent again once RetrySeconds have passed.
                            purchases.Remove(p);
                            p.listener.errorMessage = null;
                            // Defaults to 0 when the field is missing, and 0 never raises a
                            // non-negative cached count.
                            long premiumRoundsLeft = responseData.GetValue<long>("premiumRoundsLeft", 0);
                            UpdatePremiumRounds(premiumRoundsLeft);
                        }
                        else
                        {
                            p.listener.errorMessage = responseData.GetValue<string>("errorMessage", "MISSING ERROR MESSAGE!");
                        }
                    });
                // Recorded after SendRequest, so the retry window counts from the moment the
                // request was issued.
                p.lastRequestTime = DateTime.UtcNow;
            }

            if (client != null)
            {
                client.Poll();
            }
        }

        private void UpdatePremiumRounds(long premiumRoundsLeft)
        {
            JamRound round = cachedJamRound.Get();
            if (round == null) return;
            // The cached count can only rise here. With 5 cached and 3 returned it stays 5; with 5
            // cached and 8 returned it becomes 8 and the cache is marked out of date.
            if (premiumRoundsLeft > round.premiumRoundsLeft)
            {
                round.premiumRoundsLeft = premiumRoundsLeft;
                cachedJamRound.MarkOutOfDate();
            }

            // Reported whether or not the count changed, but skipped when no round is cached.
            GameAnalytics.SpendPremiumRounds(round);
        }
    }
}
