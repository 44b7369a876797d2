/// <summary>
/// Sponsor choices, with None as the zero default.
/// </summary>
public enum Sponsor : int
{
    None,
    Suzuki,
    FlyRacing,
    RedBull,
    Motosport,
    GoPro,
    RacerX,
    Drasania
}
