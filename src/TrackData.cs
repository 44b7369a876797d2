/// <summary>
/// Column heights for one lap; Track.LoadFile builds its height map from them.
/// </summary>
public class TrackData
{
	public int[] heights;
}
