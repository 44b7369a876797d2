/// <summary>
/// Turns a recorded replay event into a call on the BikeSound taken from GameSoundManager at
/// construction, and plays nothing unless the public bike field, which must be set before
/// PlayEvent, has camera focus. Both volumes end up at 1, since squaring 1 and multiplying by 1
/// change nothing, and pitch stays 0. Bike sounds use soundVol and rider sounds use riderVol, and
/// impacts and hits also pass the event's strength. Flip events, failed flips and any unlisted type
/// produce no sound.
/// </summary>
public class ReplayEventPlayer
{
    private BikeSound bikeSound;
    public Bike bike;

    public ReplayEventPlayer()
    {
        bikeSound = MonoSingleton<GameSoundManager>.instance.bikeSound;
    }

    public void PlayEvent(ReplayEvent replayEvent)
    {
        if (!bike.hasCameraFocus)
        {
            return;
        }

        float soundVol = 1f;
        float riderVol = 1f;
        float pitch = 0f;

        soundVol *= soundVol;

        riderVol *= soundVol;

        switch (replayEvent.type)
        {
            case ReplayEventType.Jump:
                bikeSound.PlayJump(soundVol, pitch);
                break;
            case ReplayEventType.BikeImpact:
                bikeSound.PlayBikeImpact(replayEvent.strength, soundVol, pitch);
                break;
            case ReplayEventType.RiderArgh:
                bikeSound.PlayRiderArgh(riderVol, pitch);
                break;
            case ReplayEventType.BodyTorsoHit:
                bikeSound.PlayBodyTorsoHit(replayEvent.strength, riderVol, pitch);
                break;
            case ReplayEventType.BodyLimbHit:
                bikeSound.PlayBodyLimbHit(replayEvent.strength, riderVol, pitch);
                break;
            case ReplayEventType.WheelCrunch:
                bikeSound.PlayWheelCrunch(replayEvent.strength, soundVol, pitch);
                break;
            case ReplayEventType.StartsRocket:
                bikeSound.PlayRocket(soundVol, pitch);
                break;
            case ReplayEventType.Backflip:
                break;
            case ReplayEventType.Frontflip:
                break;
            case ReplayEventType.BackflipFailed:
            case ReplayEventType.FrontflipFailed:
                break;
        }
    }
}
