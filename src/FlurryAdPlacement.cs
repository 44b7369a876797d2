/// <summary>
/// Ad placement options: bottom banner, top banner or full screen, numbered 0 to 2.
/// </summary>
public enum FlurryAdPlacement : int
{
    BannerBottom,
    BannerTop,
    FullScreen
}
