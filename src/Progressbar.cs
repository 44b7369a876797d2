/*
 * Scales the foreground sprite's width to show a fraction between 0 and 1.
 */
using UnityEngine;

public class Progressbar : MonoBehaviour
{
    [SerializeField]
    private UISprite background;
    [SerializeField]
    private UISprite foreground;
    [SerializeField]
    private UILabel label;

    private float maxSize;

    private float _value;

    public float value
    {
        get
        {
            return _value;
        }
        set
        {
            _value = Mathf.Clamp01(value);

            // With a starting width of 200, value 0.333 gives 66 after truncation.
            foreground.width = (int)(maxSize * _value);
        }
    }

    private void Awake()
    {
        // The foreground's width at Awake is taken as full width.
        maxSize = foreground.width;
    }
}
