/// <summary>
/// A value that runs from 0 to 1 over one second of the time passed to Update. When it arrives it
/// stays at 1, or with reverseOnFinish it turns round and runs back, so it goes back and forth.
/// </summary>
public class TimeBasedLerp
{
    const float duration = 1f;

    public bool reverseOnFinish;

    float from = 0f;
    float to = 1f;
    float time;

    public float val
    {
        get;
        private set;
    }

    public void Update(float deltaTime)
    {
        time += deltaTime;

        // A long frame can cover more than one run; the left-over time carries into the next run.
        while (time >= duration)
        {
            if (!reverseOnFinish)
            {
                time = duration;
                break;
            }

            time -= duration;
            float swap = from;
            from = to;
            to = swap;
        }

        val = from + (to - from) * (time / duration);
    }
}
