/*
 * Derives 2D arm joint positions for one side of the rider from the physics body, placing the
 * shoulder partway along the ass-to-shoulder line and offsetting the hand. UpdateArm either builds
 * a straight two-piece arm with a fixed lower arm and a scaled upper arm, or relaxes the elbow and
 * hand toward fixed crashed segment lengths. Copy takes over another arm's computed pose.
 */
using UnityEngine;

public class RiderArm
{
    public Vector2 shoulder;
    public Vector2 lowerArmElbow;
    public Vector2 upperArmElbow;
    public Vector2 hand;

    PhysicsPart elbowPart;
    PhysicsPart handPart;

    public float shoulderPosition = 0.76f; // Relative to ass as percent of back
    public int constraintIterations = 2;
    public float upperArmScale;
    public float upperArmScaleFactor = 0.75f;
    public float standardUpperArmLength = 0.4f;
    public float standardLowerArmLength = 0.7f;
    public float crashedUpperArmLength = 0.6f;
    public float crashedLowerArmLength = 0.7f;
    public float crashedUpperArmScale = 1.15f;
    public float minUpperArmLength = 0.02f;
    public Vector2 handOffset = new Vector2(-0.09f, 0.00f); // Bike model is a bit off

    public RiderArm(bool rightArm)
    {
        if (rightArm)
        {
            elbowPart = PhysicsPart.RightElbow;
            handPart = PhysicsPart.RightHand;
        }
        else
        {
            elbowPart = PhysicsPart.LeftElbow;
            handPart = PhysicsPart.LeftHand;
        }
    }

    public void UpdateArm(BikePhysics physics, bool shortUpperArm)
    {
        Vector2 m_shoulder = physics.GetPosition(PhysicsPart.Shoulder);
        Vector2 ass = physics.GetPosition(PhysicsPart.Ass);
        // With shoulderPosition 0.76, the shoulder sits 76% of the way from the ass to the physics
        // shoulder point.
        shoulder = Vector2.Lerp(ass, m_shoulder, shoulderPosition);
        lowerArmElbow = upperArmElbow = physics.GetPosition(elbowPart);
        hand = physics.GetPosition(handPart);
        hand += handOffset;
        // Solve 2 part arm based on shoulder and hand positions
        if (shortUpperArm)
        {
            Vector2 handToShoulder = shoulder - hand;
            float handShoulderDist = handToShoulder.magnitude;
            handToShoulder /= handShoulderDist;
            // Two element built
            lowerArmElbow = hand + handToShoulder * standardLowerArmLength;
            // Example: a hand 0.9 from the shoulder leaves an upper arm of 0.2, so upperArmScale
            // is 1 - (0.4 - 0.2) * 0.75 = 0.85. At 0.7 the length clamps to 0.02, the upper elbow
            // moves to the hand and the scale becomes 0.715.
            float upperArmLength = handShoulderDist - standardLowerArmLength;
            if (upperArmLength < minUpperArmLength)
            {
                upperArmLength = minUpperArmLength;
                upperArmElbow = hand;
            }
            else
            {
                upperArmElbow = lowerArmElbow;
            }
            upperArmScale = 1f - (standardUpperArmLength - upperArmLength) * upperArmScaleFactor;
        }
        else
        {
            // One element bendable - do some iteratiions to poke it right
            for (int iter = 0; iter < constraintIterations; iter++)
            {
                Vector2 shoulderToLowerArmElbow = shoulder - lowerArmElbow;
                float m_shoulderToLowerArmElbow = shoulderToLowerArmElbow.magnitude;
                // slct is the fraction of the elbow-to-shoulder vector that brings the elbow to
                // crashedUpperArmLength from the shoulder, so a distance of 1.0 gives 0.4. The
                // hand is then pulled the same way to crashedLowerArmLength from the moved elbow,
                // while the shoulder never moves.
                float slct = (m_shoulderToLowerArmElbow - crashedUpperArmLength) / m_shoulderToLowerArmElbow;
                lowerArmElbow += shoulderToLowerArmElbow * slct;

                Vector2 lowerArmElbowToHand = lowerArmElbow - hand;
                float m_lowerArmElbowToHand = lowerArmElbowToHand.magnitude;
                float leth = (m_lowerArmElbowToHand - crashedLowerArmLength) / m_lowerArmElbowToHand;
                hand += lowerArmElbowToHand * leth;
            }

            upperArmElbow = lowerArmElbow;
            upperArmScale = crashedUpperArmScale;
        }
    }

    public void Copy(RiderArm arm)
    {
        shoulder = arm.shoulder;
        lowerArmElbow = arm.lowerArmElbow;
        upperArmElbow = arm.upperArmElbow;
        hand = arm.hand;
        upperArmScale = arm.upperArmScale;
    }
}
