/// <summary>
/// Render queue numbers, where lower values draw earlier; Geometry 2000, AlphaTest 2450,
/// Transparent 3000 and Overlay 4000 match Unity's built-in queues, and the other entries sit just
/// around them. Each of the eight bikes takes four consecutive slots in the order Bike, Dust,
/// Lumps, Rocket, so bike i starts at 3001 + 4 × i. For example, Bike2 is 3009 and Rocket2 is 3012.
/// The near track layers (3033 to 3035) come after all bikes.
/// </summary>
public enum GameRenderQueue : int
{
    TrackSideNearSkirt = 1999,
    Geometry = 2000,
    TrackSideFarSkirt = 2001,
    BackgroundLayer0_Opaque = 2002,
    BackgroundLayer1_Opaque = 2003,
    BackgroundLayer2_Opaque = 2004,
    AlphaTest = 2450,
    BackgroundLayer2 = 2451,
    BackgroundLayer1 = 2452,
    BackgroundLayer0 = 2453,
    CameraFlashes = 2454,
    LapLines = 2455,
    Shadows = 2456,
    DoodadLayerFar = 2457,
    FenceFar = 2458,
    Billboards = 2459,
    TrackLayerSideFar = 2460,
    SunRays = 2461,
    Transparent = 3000,

    //Bikes (8)
    Bike0 = 3001,
    Dust0 = 3002,
    Lumps0 = 3003,
    Rocket0 = 3004,

    Bike1 = 3005,
    Dust1 = 3006,
    Lumps1 = 3007,
    Rocket1 = 3008,

    Bike2 = 3009,
    Dust2 = 3010,
    Lumps2 = 3011,
    Rocket2 = 3012,

    Bike3 = 3013,
    Dust3 = 3014,
    Lumps3 = 3015,
    Rocket3 = 3016,

    Bike4 = 3017,
    Dust4 = 3018,
    Lumps4 = 3019,
    Rocket4 = 3020,

    Bike5 = 3021,
    Dust5 = 3022,
    Lumps5 = 3023,
    Rocket5 = 3024,

    Bike6 = 3025,
    Dust6 = 3026,
    Lumps6 = 3027,
    Rocket6 = 3028,

    Bike7 = 3029,
    Dust7 = 3030,
    Lumps7 = 3031,
    Rocket7 = 3032,

    TrackLayerSideNear = 3033,
    FenceNear = 3034,
    DoodadLayerNear = 3035,

    MenuBike = 3999,
    Overlay = 4000,
    DebugOverlay = 4001
}
