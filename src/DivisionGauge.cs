using UnityEngine;

public class DivisionGauge : MonoBehaviour
{
	public Transform gaugeSprite;
	public float minRotate = 95;
	public float maxRotate = -85;
	private float timer = 0.5f; //After half a second, the gauge will start revving up
	private Animation gaugeAnim;
	private float divisionIncrement;
	private bool moveToRotation = false;
	private Quaternion rotateTo;
		
	void Start () 
	{
		gaugeAnim = GetComponent<Animation>();
	}
	
	void Update ()
    {
        // Timer counts down, then the rev-up animation plays once, and only then does the rotation
        // tracking run.
        if (timer > 0)
        {
			timer -= Time.deltaTime;
        }
		else if (timer < 0)
		{
			gaugeAnim.Play("Division Gauge RevUp");
			timer = 0;
		}
		//Tracks if you earned a division, and moves the gauge up to that rotation
		else if (moveToRotation)
        {
            float angle = Quaternion.Angle(gaugeSprite.rotation, rotateTo);
            // Step shrinks as the gauge nears its target, e.g. 90° remaining at 60 fps turns about
            // 2.08° this frame.
            float deg = angle / 360 * 500 * Time.deltaTime;

            gaugeSprite.rotation = Quaternion.RotateTowards(gaugeSprite.rotation, rotateTo, deg);
            // Rotation tracking stops only once the rotation compares equal to the target.
            if (gaugeSprite.rotation == rotateTo)
			{
				moveToRotation = false;
			}
		}
	}
	
	public void StartGauge(int division)
    {
		gaugeSprite.localEulerAngles = new Vector3(0, 0, maxRotate);
		// Division becomes a 0 to 1 fraction; with 5 divisions, division 2 gives 0.5.
		divisionIncrement = (float)division / (float)(Divisions.instance.divisions.Count - 1);
		timer = 0.5f;
		moveToRotation = false;
	}
	
	//Gets called as an Animation Event
	public void RevComplete()
    {
        // Comparing against .999 rather than 1 tolerates float rounding in the division fraction.
        if (divisionIncrement >= .999f) //If you earned the highest division, play RevMax
        {
            gaugeAnim.Play("Division Gauge Max");
        }
        else
        {
            // Fraction 0 maps to maxRotate and 1 to minRotate, e.g. 0.5 with defaults gives 5°.
            float angle = Mathf.Lerp(maxRotate, minRotate, divisionIncrement);
            rotateTo = Quaternion.Euler(0, 0, angle);
            moveToRotation = true;
        }
    }
}
