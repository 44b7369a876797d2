/// <summary>
/// Point indices below NumParticles (48), listed out of numeric order with gaps. Debug1 and Debug2
/// take the implicit values 49 and 50.
/// </summary>
public enum PhysicsPart : int
{
    RearWheelCenter = 0,
    RearWheelEdge = 1,
    FrontWheelCenter = 15,
    FrontWheelEdge = 16,
    HandleBar = 31,
    Fork = 32,
    RearDamperAttachment = 34,
    RightFoot = 44,
    RightKnee = 42,
    RightHand = 36,
    RightElbow = 38,
    Ass = 41,
    Shoulder = 40,
    LeftFoot = 45,
    LeftKnee = 43,
    LeftHand = 37,
    LeftElbow = 39,
    BikeCenterOfMass = 46,
    RiderCenterOfMass = 47,
    NumParticles = 48,
    Debug1,
    Debug2
}
