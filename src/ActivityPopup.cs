/*
 * Shows a message popup with a looping activity indicator and an optional cancel button. Show
 * creates the popup through the PopupSystem singleton, sets the message and the cancel delegate,
 * then pushes it. The cancel label is visible only when a delegate is given. The back button
 * routes to cancel, so without a delegate the popup cannot be backed out of. Each frame Update
 * reapplies animationSpeed to the "Activity Indicator" clip, so changes to the field take effect
 * at once.
 */
using UnityEngine;

public class ActivityPopup : Popup
{
    public delegate void CancelDelegate(ActivityPopup popup);

    [SerializeField] private Animation activityIndicator;
    [SerializeField] private float     animationSpeed;
    [SerializeField] private UILabel   messageLabel;
    [SerializeField] private UILabel   cancelLabel;

    private CancelDelegate cancelDelegate;

    private float animationTime;

    public static ActivityPopup Show(string message, CancelDelegate cancelDelegate = null)
    {
        PopupSystem popupMenu = MonoSingleton<PopupSystem>.instance;

        ActivityPopup learnToPlayIntro = popupMenu.CreatePopup<ActivityPopup>("ActivityPopup");
        learnToPlayIntro.SetMessage(message);
        learnToPlayIntro.SetCancelDelegate(cancelDelegate);
        popupMenu.Push(learnToPlayIntro);

        return learnToPlayIntro;
    }

    public void SetMessage(string message)
    {
        messageLabel.text = message;
    }

    public void SetCancelDelegate( CancelDelegate cancelDelegate = null )
    {
        this.cancelDelegate = cancelDelegate;
        // The cancel control is hidden when the delegate is null, so the user is offered cancel
        // only when something will handle it.
        cancelLabel.gameObject.SetActive(cancelDelegate != null);
    }

    private void OnClickCancel()
    {
        if (cancelDelegate == null)
        {
            return;
        }

        // The popup is popped before the delegate runs, so the delegate sees the popup already off
        // the stack.
        MonoSingleton<PopupSystem>.instance.Pop();
        cancelDelegate(this);
    }

    protected override void Update()
    {
        base.Update();
        activityIndicator["Activity Indicator"].speed = animationSpeed;
    }

    #region Button navigation functions
    protected override void DoBack()
    {
        OnClickCancel();
    }
    #endregion
}
