using UnityEngine;

/// <summary>
/// Height samples are stored row-major, so a point (x, z) lives at index x + z * xsize.
/// </summary>
public class HeightMap {
	private int[] m_heightData;
	private int m_xsize;
	private int m_ysize;
	private int m_padding;
	private Vector3 m_stepScale;

	public int[] heightData { get { return m_heightData; } }
	public int xsize { get { return m_xsize; } }
	public int ysize { get { return m_ysize; } }
	public int padding { get { return m_padding; } }
	public Vector3 stepScale { get { return m_stepScale; } set { m_stepScale = value; } }

	public void SetHeightData(int[] heightData, int xsize, int ysize)
	{
		m_heightData = heightData;
		m_xsize = xsize;
		m_ysize = ysize;
	}
	
	private int HermiteInterpolate(double y0,double y1,
	   double y2,double y3,
	   double mu)
	{
		double m0,m1,mu2,mu3;
		double a0,a1,a2,a3;
		// With tension fixed at 1 both tangents m0 and m1 come out zero, so the curve is a smooth
		// step from y1 to y2 and y0, y3 have no effect.
		double tension = 1f;
		double bias = 0f;

		mu2 = mu * mu;
		mu3 = mu2 * mu;
		m0  = (y1-y0)*(1+bias)*(1-tension)/2;
		m0 += (y2-y1)*(1-bias)*(1-tension)/2;
		m1  = (y2-y1)*(1+bias)*(1-tension)/2;
		m1 += (y3-y2)*(1-bias)*(1-tension)/2;
		a0 =  2*mu3 - 3*mu2 + 1;
		a1 =   mu3 - 2*mu2 + mu;
		a2 =   mu3 -  mu2;
		a3 = -2*mu3 + 3*mu2;
		return (int)(a0*y1+a1*m0+a2*m1+a3*y2);
	}

	/// <summary>
	/// Takes the heightmap that's currently been loaded, and extends it
	/// by interpolating, so that it can be used as a track to play on.
	/// </summary>
	/// <param name="start">How many points to prepend to the beginning of
	///  the heightmap (repeats the first point). </param>
	/// <param name="times">How many times to duplicate the heightmap 
    ///  (always at least once)</param>
	/// <param name="padding">How many points to interpolate between each
	/// duplication.</param>
	/// <param name="end">How many trailing points to repeat after the last
	/// duplication.</param>
	public void ExtendHeightMap(int start, int times, int padding, int end)
	{
		m_padding = padding;
		// Example: start 10, xsize 100, times 3, padding 20, end 5 gives 10 + 300 + 40 + 5 = 355
		// points.
		int newSize = start+xsize*times+padding*(times-1)+end;
		// The loops below read oldData[0], [1], [xsize-2] and [xsize-1], so the loaded map needs
		// at least two points.
		int[] oldData = heightData;
		int[] newData = new int[newSize];
		int j = 0;
		for(; j < start; j++)
		{
			newData[j] = oldData[0];
		}
		
		for (int time = 0; time < times; time++)
		{
			for (int i=0; i < xsize; i++)
			{
				newData[j] = oldData[i];
				j++;
			}
			
			// Only interpolate on first n-1 duplications
			if (time != times-1)
			{
				for(int i=0; i < padding; i++)
				{
					// mu runs from 1/padding up to exactly 1, so the last padded point equals
					// oldData[0] and the next copy starts level with it.
					double mu = (double)(i+1)/(double)padding;
					newData[j] = HermiteInterpolate(oldData[xsize-2],
					                                oldData[xsize-1],
					                                oldData[0],
					                                oldData[1],
					                                mu);
					j++;
				}
			}
		}
		
		for(int i=0; i < end; i++)
		{
			// Here y1 is the last point and y2 repeats it, so the tail eases from the final height
			// into a flat run at that height.
			double mu = (double)(i+1)/(double)end;
			newData[j] = HermiteInterpolate(oldData[xsize-2],
			                                oldData[xsize-1],
			                                oldData[xsize-1],
			                                oldData[xsize-1],
			                                mu);
			j++;
		}
		
		// Only xsize changes; ysize is kept, so this is meant for a single row of heights.
		SetHeightData(newData, newSize, ysize);
	}

	public int GetTrueHeightAtPoint(int x, int z)
	{
		return heightData[x + (z * xsize)];
	}
	
	public int FindLowestY()
	{
		if (m_heightData.Length == 0) { return 0; }
		int theLowest = m_heightData[0];
		for (int i = 0; i < m_heightData.Length; i++)
		{
			int theHeight = m_heightData[i];
			if (theHeight < theLowest)
			{
				theLowest = theHeight;
			}
		}
    
		return theLowest;
	}
	
	public void FindExtremeY(out float min, out float max, int ignoreAtStart = 0)
	{
		if (m_heightData.Length == 0) { min = max = 0; return; }
		// Seeding from ignoreAtStart keeps the skipped leading points, such as repeated start
		// points, out of min and max.
		min = max = m_heightData[ignoreAtStart];
		for (int i = ignoreAtStart; i < m_heightData.Length; i++)
		{
			int theHeight = m_heightData[i];
			min = Mathf.Min(min, theHeight);
			max = Mathf.Max(max, theHeight);
		}
	}
}
