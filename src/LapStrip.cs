/*
 * Lap counter banner. Awake hides its labels and sprite and deactivates the object. ShowLap writes
 * "lap / maxLaps" into both value labels and starts a coroutine that shows the parts and plays the
 * three animations. Once the strip animation stops, the coroutine hides the parts again.
 */
using System.Collections;
using UnityEngine;

public class LapStrip : MonoBehaviour
{
    [System.Serializable]
    public class References
    {
        public Animation stripAnimation = null;
        public Animation lapAnimation = null;
        public Animation valueAnimation = null;

        public UILabel lapLabel = null;
        public UILabel lapShadowLabel = null;
        public UILabel valueLabel = null;
        public UILabel valueShadowLabel = null;
        public UISprite stripSprite = null;
    }

    [SerializeField] References refs = null;

    void Awake()
    {
        EnableParts(false);
        gameObject.SetActive( false );
    }

    public void ShowLap( int lap, int maxLaps )
    {
        // The object is activated before StartCoroutine, because Unity cannot start a coroutine on
        // an inactive object. It stays active after the parts are hidden.
        gameObject.SetActive( true );

        var valueStr = string.Format( "{0} / {1}", lap, maxLaps );

        refs.valueShadowLabel.text = valueStr;
        refs.valueLabel.text = valueStr;

        StartCoroutine( ShowLapInternal() );
    }

    IEnumerator ShowLapInternal()
    {
        EnableParts( true );
        refs.stripAnimation.Play();
        refs.lapAnimation.Play();
        refs.valueAnimation.Play();

        do
        {
            yield return null;
        }
        while ( refs.stripAnimation.isPlaying );

        EnableParts( false );
    }

    void EnableParts( bool enabled )
    {
        refs.lapLabel.enabled = enabled;
        refs.lapShadowLabel.enabled = enabled;
        refs.valueLabel.enabled = enabled;
        refs.valueShadowLabel.enabled = enabled;

        refs.stripSprite.enabled = enabled;
    }
}
