/*
 * Shows a floating "N.NNs Stoppie" label next to the player bike's front wheel. Init finds the
 * wheel, LateUpdate projects its position into GUI space every frame, and Show runs a coroutine
 * that fades the label in, holds it, blinks it and hides it. Start takes the label's set alpha as
 * the maximum and hides the label.
 */
using System.Collections;
using UnityEngine;

public class StoppieDisplay : MonoBehaviour
{
    [SerializeField] private UILabel label;

    private GameObject target;
    private Camera worldCamera;

    [SerializeField]
    private Camera guiCamera;

    private float maxAlpha;

    private float currentTime = 0f;

    private void Start()
    {
        // The maximum is read before the label is hidden, so it keeps the alpha set on the label.
        maxAlpha = label.color.a;
        label.alpha = 0f;
    }

    public void Init(PlayerBike bike)
    {
        // Init needs a child named FrontWheel; without a target, Show and LateUpdate do nothing.
        Transform t = bike.transform.FindChild("FrontWheel");
        target = t.gameObject;
    }

    /// <summary>
    /// Ignores times shorter than the one currently shown, so only a longer stoppie restarts the
    /// display; currentTime resets when the sequence ends or Hide is called.
    /// </summary>
    public void Show(float stoppieTime)
    {
        if (target == null || stoppieTime < currentTime)
        {
            return;
        }
        currentTime = stoppieTime;
        // Stops any running sequence first so two sequences never fight over the label's alpha.
        StopAllCoroutines();
        StartCoroutine(RadicalRoutine.Create(this.ShowInternal(stoppieTime)).enumerator);
    }


    public void Hide()
    {
        StopAllCoroutines();
        label.alpha = 0f;
        currentTime = 0f;
    }
    
    private IEnumerator ShowInternal(float  stoppieTime)
    {
        // Two decimals: 1.5 shows as "1.50s Stoppie".
        label.text = string.Format("{0:0.00}s Stoppie", stoppieTime);
        yield return new DoWhile(() =>
        {
            // Alpha rises by deltaTime per step, so a fade from 0 to 1 takes about one second.
            label.alpha = Mathf.Min(maxAlpha, label.alpha + Time.deltaTime);
        },
        () =>
        {
            return label.alpha < maxAlpha;
        }, 3f);
        // After a second at full alpha the label blinks off and on at 0.3 s steps, ending hidden
        // 2.8 s later.
        yield return new Wait(1f);
        label.alpha = 0f;
        yield return new Wait(0.3f);
        label.alpha = maxAlpha;
        yield return new Wait(0.3f);
        label.alpha = 0f;
        yield return new Wait(0.3f);
        label.alpha = maxAlpha;
        yield return new Wait(0.3f);
        label.alpha = 0f;
        yield return new Wait(0.3f);
        label.alpha = maxAlpha;
        yield return new Wait(0.3f);
        label.alpha = 0f;
        currentTime = 0f;
    }

    private void LateUpdate()
    {
        if(target == null)
        {
            return;
        }
        // Fetched every frame, so a replaced bike camera is followed.
        worldCamera = MonoSingleton<GameSystem>.instance.bikeCamera.camera;
        Vector3 v = worldCamera.WorldToViewportPoint(target.transform.position);
        v = guiCamera.ViewportToWorldPoint(v);
        // Turns a shift of 100 pixels right and 50 down into viewport units, which are added to
        // the GUI-space position.
        Vector3 offset = guiCamera.ScreenToViewportPoint(Vector3.right * 100 + Vector3.down * 50);
        v.x += offset.x;
        v.y += offset.y;
        v.z = 0f;
        transform.position = v;
 
    }
}
