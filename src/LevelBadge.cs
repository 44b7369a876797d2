/*
 * Shows a level number and an experience bar, either set at once through Set or animated frame by
 * frame toward a target through Animate. Animate only records the target; Update does the
 * stepping. When the target level is higher, the bar fills to 1, resets to 0, raises the level,
 * pulses the labels and invokes onNewLevel, repeating per level. It then fills to the target
 * fraction and invokes onFinished. The experience and level setters push each value straight into
 * the bars and labels.
 */
using UnityEngine;


[ExecuteInEditMode]
public class LevelBadge : MonoBehaviour
{
    [SerializeField]
    private UILabel levelLabelBig;
    
    [SerializeField]
    private UILabel levelLabelSmall;

    [SerializeField]
    private UILabel levelTextLabel;
    
    [SerializeField]
    private UISprite oldExpBar;
    
    [SerializeField]
    private UISprite newExpBar;

    public bool showLevelText;

    public System.Action<int> onNewLevel;
    public System.Action onFinished;

    bool filling = false;
    int fillLevel;
    float fillExperience;
    bool fillOldExp;

    bool pulsing = false;
    float pulseProgress = 0.0f;

    float _experience;
    private float experience
    {
        get
        {
            return _experience;
        }
        set
        {
            _experience = value;
            // During an animation the old bar stays at its starting fill until the first level-up
            // sets fillOldExp, so the gain shows on the new bar alone.
            if (!filling || fillOldExp)
            {
                oldExpBar.fillAmount = value;
            }
            newExpBar.fillAmount = value;
        }
    }

    int _level;
    private int level
    {
        get
        {
            return _level;
        }
        set
        {
            _level = value;
            levelLabelSmall.text = value.ToString();
            levelLabelBig.text = value.ToString();
        }
    }

    public float scale
    {
        set
        {
            gameObject.transform.localScale = new Vector3(value, value, value);
        }
    }

    public void Set(long lvl, double exp)
    {
        Set((int)lvl, (float)exp);
    }   
    
    public void Set(int lvl, float exp)
    {
        level = lvl;
        experience = exp;
    }

    public void Animate(long lvl, double exp)
    {
        Animate((int)lvl, (float)exp);
    }
    
    public void Animate(int lvl, float exp)
    {
        filling = true;
        fillLevel = lvl;
        // Only the fraction is clamped; if the target level is below the current one, Update's
        // else branch never lowers the level and only moves experience to the target.
        fillExperience = Mathf.Clamp01(exp);
        fillOldExp = false;
    }

    void Update()
    {
        // ExecuteInEditMode makes this label switching run in the editor as well.
        levelLabelBig.gameObject.SetActive(!showLevelText);
        levelLabelSmall.gameObject.SetActive(showLevelText);
        levelTextLabel.gameObject.SetActive(showLevelText);

        if (filling)
        {
            // Speed in bar units per second is the remaining distance, clamped to 0.2–2. For
            // example, 3.5 toward 5.25 gives 1.75, and 0.1 remaining gives 0.2.
            float slerp = Mathf.Clamp(Mathf.Abs((fillLevel + fillExperience) - (level + experience)), 0.20f, 2f);

            if (level < fillLevel)
            {
                if (experience < 1.0f)
                {
                    experience += Time.deltaTime * slerp;
                }
                else
                {
                    // Any overshoot past 1 is discarded rather than carried into the next level.
                    experience = 0.0f;
                    level ++;
                    fillOldExp = true;

                    PulseLevel();
                    if (onNewLevel != null)
                        onNewLevel(level);
                }
            }
            else
            {
                if (experience < fillExperience)
                {
                    experience += Time.deltaTime * slerp;
                }
                else
                {
                    experience = fillExperience;
                    filling = false;

                    if (onFinished != null)
                        onFinished();
                }
            }
        }

        if (pulsing)
        {
            // At 4 per second a pulse lasts 0.25 s.
            pulseProgress += Time.deltaTime * 4.0f;
            
            if (pulseProgress >= 1.0f)
            {
                pulseProgress = 1.0f;
                pulsing = false;
            }

            Transform trans = levelLabelBig.transform;
            // |cos(πt)| takes the labels from full size to zero at t = 0.5 and back to full size
            // at t = 1.
            Vector3 scale = Vector3.one * Mathf.Abs(Mathf.Cos(pulseProgress * Mathf.PI));

            levelLabelSmall.transform.localScale = scale;
            trans.localScale = scale;
        }
    }

    void PulseLevel()
    {
        pulseProgress = 0.0f;
        pulsing = true;
    }
}
