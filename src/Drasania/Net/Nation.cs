/*
 * Reads the nation table from a CSV file once per process into a static list and an id-keyed
 * dictionary. It then hands that dictionary to Region.LoadRegions so that each nation's regions
 * list is filled. The static nations property, GetNation and the constructor all call LoadNations,
 * which returns at once after the first load.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;

namespace Drasania.Net
{
	[System.Serializable]
	public class Nation
	{
		// Cache
		Dictionary<string, Region> regionsById;

		static List<Nation> m_nations;
		static Dictionary<string, Nation> nationsById;

		Nation (string id, string name, string nativeName)
		{
			// m_nations is assigned before any Nation is built, so this call returns immediately
			// while LoadNations is still reading rows.
			LoadNations ();
			this.id = id;
			this.name = name;
			this.nativeName = nativeName;
			regions = new List<Region>();
			regionsById = new Dictionary<string, Region>();
		}

		public string id { get; private set; }
		public string name { get; private set; }
		public string nativeName { get; private set; }
		public List<Region> regions { get; private set; }

		public static List<Nation> nations
		{
			get
			{
				if (m_nations == null) {
					LoadNations ();
				}
				return m_nations;
			}
		}
		static string NationsPath
		{
			get
			{
				return Path.Combine (Paths.AppContentDataPath, "TurboNet/Nations.csv");
			}
		}

		public static Nation GetNation (string id)
		{
			LoadNations ();
			Nation nation = null;
			// A null or empty id returns null without logging; only a non-empty id that is not in
			// the table is logged.
			if (!string.IsNullOrEmpty (id) && !nationsById.TryGetValue (id, out nation)) {
				Debug.LogError ("Unknown nation id=" + id);
			}
			return nation;
		}

		public Region GetRegion (string id)
		{
			Region region = null;
			if (!string.IsNullOrEmpty (id) && !regionsById.TryGetValue (id, out region)) {
				Debug.LogError ("Unknown region id=" + id);
			}
			return region;
		}

		public void AddRegion (Region region)
		{
			regions.Add (region);
			// Dictionary.Add throws on a duplicate region id, and by then the region has already
			// been appended to the list.
			regionsById.Add (region.id, region);
		}

		static void LoadNations()
		{
			if (m_nations != null) {
				return;
			}
			Debug.Log ("Loading Nations.");
			m_nations = new List<Nation>(250);
			nationsById = new Dictionary<string, Nation>(250);
			var line = new string[3];
			using (CSVReader reader = new CSVReader(NationsPath))
			{
				while (reader.ReadNextLine (line))
				{
					var nation = new Nation (line[0], line[1], line[2]);
					m_nations.Add (nation);
					nationsById.Add (nation.id, nation);
				}
			}
			Region.LoadRegions (nationsById);
		}

		public override string ToString ()
		{
			return this.name;
		}
	}
}
