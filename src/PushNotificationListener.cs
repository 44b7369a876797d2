/*
 * Holds one pending push notification and handles it only once the game can show an alert.
 * OnNotificationReceived and OnOpenedFromPushNotification store the payload through
 * GotNotification, replacing any earlier pending one. Update, when its owner calls it, checks
 * CanShowNotification and then passes the payload to HandleNotification. HandleNotification reads
 * the payload's short keys and works out the message text, the alert type and whether to show an
 * alert.
 */
using System.Collections.Generic;
using Drasania.Net;
using UnityEngine;

public class PushNotificationListener
{
  Dictionary<string, object> waitingNotification;
  bool waitingShowAlert;
  bool startedFromNotification;

  public PushNotificationListener()
  {
  }

  public void Update()
  {
    if (this.waitingNotification != null && this.CanShowNotification())
    {
      this.ShowWaitingNotification();
    }
  }

  void ShowWaitingNotification()
  {
    if (this.waitingNotification != null)
    {
      this.HandleNotification(this.waitingNotification, this.waitingShowAlert);
      // Cleared after HandleNotification returns, even when it bailed out on a read error, so a
      // bad payload is dropped instead of retried on every Update.
      this.waitingNotification = null;
    }
  }

  void GotNotification(Dictionary<string, object> notificationJson, bool showAlert)
  {
    this.waitingNotification = notificationJson;
    this.waitingShowAlert = showAlert;
    this.startedFromNotification = false;
  }

  bool CanShowNotification()
  {
    // Blocks during live play. With a GameSystem present, returns false while the game is unpaused
    // and the level unfinished. Without one, blocks only on the asset-install scene.
    if (MonoSingleton<GameSystem>.hasInstance
      ? !MonoSingleton<GameSystem>.instance.isPaused && !MonoSingleton<LogicSystem>.instance.levelFinished
      : Application.loadedLevelName == Scenes.installAssets)
    {
      return false;
    }

    if (SceneLoader.isLoading)
    {
      return false;
    }

    MenuSystem menu_sys = MonoSingleton<MenuSystem>.instance;
    PopupSystem popup_sys = MonoSingleton<PopupSystem>.instance;

    if (menu_sys.IsTransitioning() || popup_sys.IsTransitioning())
    {
      return false;
    }

    if (popup_sys.Peek() is ActivityPopup)
    {
      return false;
    }

    return true;
  }

  void HandleNotification(Dictionary<string, object> notificationJson, bool showAlert)
  {
    string thumbnailUrl;
    string alertText;
    string qrCode;
    string notificationID;
    string alertType;
    string showAlertString;

    try
    {
      thumbnailUrl = notificationJson.GetValue<string>("a", null);
      alertText = notificationJson.GetValue<string>("text", null);
      qrCode = notificationJson.GetValue<string>("q", null);
      notificationID = notificationJson.GetValue<string>("n", "push_notification");
      alertType = notificationJson.GetValue<string>("t", null);
      showAlertString = notificationJson.GetValue<string>("s", "0");
    }
    catch (System.Exception e)
    {
      Debug.LogException(e);
      return;
    }

    bool hasThumbnail = !string.IsNullOrEmpty(thumbnailUrl);
    // The message is the "text" value with the "q" value appended after a space when present; e.g.
    // text "Win" and q "X1" give "Win X1".
    string alertMessage = alertText ?? string.Empty;

    if (!string.IsNullOrEmpty(qrCode))
      alertMessage = alertMessage + " " + qrCode;

    Alert.Type type = hasThumbnail ? Alert.Type.PopupWithImage : Alert.Type.Popup;

    if (alertType == "yesno")
      type = Alert.Type.YesNo;
    else if (alertType == "ok")
      type = Alert.Type.Ok;
    else if (alertType == "okcancel")
      type = Alert.Type.OkCancel;

    // The order of these checks sets priority. An "s" of "1" forces true. An empty message then
    // forces false. A non-empty message without a thumbnail forces true. Only a message with a
    // thumbnail keeps the incoming or "s" value.
    if (showAlertString == "1")
    {
      showAlert = true;
    }

    if (string.IsNullOrEmpty(alertMessage))
    {
      showAlert = false;
    }
    else if (!hasThumbnail)
    {
      showAlert = true;
    }
  }

  public void OnNotificationReceived(Dictionary<string, object> notificationJson)
  {
    // Asks for an alert unless startedFromNotification is set; GotNotification resets that flag to
    // false.
    this.GotNotification(notificationJson, !this.startedFromNotification);
  }

  public void OnOpenedFromPushNotification(Dictionary<string, object> notificationJson)
  {
    this.GotNotification(notificationJson, false);
  }
}
