/// <summary>
/// Track data plus one feature value per height, and the lap count.
/// </summary>
public class TrkTrackData : TrackData
{
	public int[] features;
	
	public int laps;
}
