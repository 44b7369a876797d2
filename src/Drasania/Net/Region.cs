/*
 * Holds one region of a nation and loads the region table from a CSV file whose rows give the
 * nation id, then the region id, name and native name. LoadRegions needs the filled nation
 * dictionary, so it runs at the end of Nation.LoadNations.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;

namespace Drasania.Net
{
	[System.Serializable]
	public class Region
	{
		public Region(string id, string name, string nativeName)
		{
			this.id = id;
			this.name = name;
			this.nativeName = nativeName;
		}

		public string id { get; private set; }
		public string name { get; private set; }
		public string nativeName { get; private set; }

		static string RegionsPath
		{
			get
			{
				return Path.Combine (Paths.AppContentDataPath, "TurboNet/Regions.csv");
			}
		}

		public static void LoadRegions(Dictionary<string, Nation> nations)
		{
			Debug.Log ("Loading Regions.");
			Nation currentNation = null;
			var line = new string[4];
			using (CSVReader reader = new CSVReader(RegionsPath))
			{
				while (reader.ReadNextLine (line))
				{
					var nationId = line[0];
					var region = new Region (line[1], line[2], line[3]);

					Nation nation;
					// Consecutive rows for one nation reuse the last lookup; a nation id missing
					// from the dictionary makes the indexer below throw.
					if (currentNation != null && currentNation.id == nationId)
					{
						// this saves us a dictionary lookup if it's the same nation as the been using.
						nation = currentNation;
					}
					else
					{
						nation = nations[nationId];
						currentNation = nation;
					}
					nation.AddRegion (region);
				}
			}
		}

		public override string ToString ()
		{
			return this.name;
		}
	}
}
