/*
 * Turns a body angle into a clamped head rotation and a rotated head offset. The two-point Update
 * takes the angle of the hip-to-shoulder vector with Atan2 and passes it on. Results are left in
 * the public position and rotation fields.
 */
using System;
using UnityEngine;

[Serializable]
public class HeadAnimation
{
    //initialized by editor
    public HeadSkinPart head;
    //computed by engine
    public Vector2 position;
    public float rotation;

	public		float		wantedRotation	= 0.20071286f;
	public		float		maxRotation		= 0.08726646f;
	public		float		minRotation		= -1.3089969f;

    public HeadAnimation(HeadSkinPart head)
    {
        this.head = head;
    }

    public void Update(Vector2 ass, Vector2 shoulder)
    {
        var shoulderToHead = shoulder - ass;
        var bodyAngle = Mathf.Atan2(shoulderToHead.y, shoulderToHead.x);

        Update(bodyAngle);
    }

    public void Update(float bodyAngle)
    {
        rotation = wantedRotation - bodyAngle;
        if (rotation <= -Mathf.PI)
        {
            rotation += 2 * Mathf.PI;
        }
        else if (rotation > Mathf.PI)
        {
            rotation -= 2 * Mathf.PI;
        }
        // Outside [minRotation, maxRotation], the excluded arc from maxRotation up to minRotation
        // + 2π is mapped back onto the allowed range by Mathf.Lerp, which clamps k to 0..1. For
        // example, rotation 1.571 gives k ≈ 0.304 and a new rotation ≈ -0.337.
        if (rotation < minRotation || rotation > maxRotation)
        {
            var start = maxRotation;
            var end = minRotation + 2 * Mathf.PI;
            if (rotation < 0.0f)
            {
                rotation += 2 * Mathf.PI;
            }
            var k = (rotation - start) / (end - start);
            rotation = Mathf.Lerp(maxRotation, minRotation, k);
        }

        var cos = Mathf.Cos(rotation);
        var sin = Mathf.Sin(rotation);

        position.x = cos * head.headPosition.x - sin * head.headPosition.y;
        position.y = sin * head.headPosition.x + cos * head.headPosition.y;
    }
}
