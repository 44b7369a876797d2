/// <summary>
/// Kinds of replay event, with None as the zero value.
/// </summary>
public enum ReplayEventType : int
{
    None,
    Jump,
    BodyTorsoHit,
    RiderArgh,
    BikeImpact,
    WheelCrunch,
    Backflip,
    Frontflip,
    BackflipFailed,
    FrontflipFailed,
    BodyLimbHit,
    StartsRocket
}
