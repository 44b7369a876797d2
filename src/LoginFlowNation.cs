/*
 * Lets the player choose a nation and, where that nation has regions, a region, then reports both
 * through onClickDone. Start fills the country list, preselects the detected country and runs the
 * same selection callback the list uses, so the region widgets match the initial choice. The
 * nation and region fields hold the current selection that OnClickDone validates.
 */
using UnityEngine;
using System;
using Drasania.Net;
using System.Linq;

public class LoginFlowNation : Popup
{
	public Action<Nation, Region> onClickDone;
	public Action onClickCancel;
	
	[SerializeField] DropDownList countryDropDownList;
	[SerializeField] DropDownList regionDropDownList;
	[SerializeField] GameObject regionLabel;
	[SerializeField] GameObject regionDropDownButton;	
	
	Nation nation;
	Region region;
	
	protected override void Start()
	{
		base.Start();
		regionLabel.SetActive(false);
		regionDropDownButton.SetActive(false);
		
		// countryDropDownList
		
		Action<string> countryCallback = delegate (string nationStr)
		{
			if(string.IsNullOrEmpty(nationStr))
				return;
			
			// Select nation
			Nation n = Nation.nations.First(delegate (Nation obj) { return obj.name == nationStr;});
			if (n == this.nation)
				return;
			this.nation = n;
			// Changing nation clears any earlier region, so Done demands a new region pick.
			region = null;
			
			// Update regions
			bool showRegions = this.nation.regions.Any();
			regionLabel.SetActive(showRegions);
			regionDropDownButton.SetActive(showRegions);
			
			if (showRegions)
			{
				// The region list starts at index 0 with a placeholder prompt; region stays null
				// until onSelect fires.
				regionDropDownList.Init(this.nation.regions.Select(delegate (Region r) {return r.name;}).ToList(), 0, "--- select region ---");
				
				// regionDropDownList
				
				regionDropDownList.onSelect = delegate (string regionStr)
				{
					if(string.IsNullOrEmpty(nationStr))
						return;
					
					// Select region
					region = this.nation.regions.First(r => r.name == regionStr);
				};
			}
		};
		
		// Determine country selection
		
		int countryIndex = Nation.nations.FindIndex(n => n.id == MonoSingleton<CountryDetection>.instance.countryCode);
		// Fallback order is the detected country code, then "US", then index 0 if "US" is also
		// missing (FindIndex gives -1 and Max lifts it to 0).
		if (countryIndex < 0)
		{
			// If nation not found, default to US
			int indexUS = Nation.nations.FindIndex(n => n.id == "US");
			countryIndex = Mathf.Max(0, indexUS);
		}
		
		// Init countryDropDownList
		
		countryDropDownList.Init(Nation.nations.Select(delegate (Nation n){return n.name;}).ToList(), countryIndex);
		countryDropDownList.onSelect = countryCallback;
		
		// Trigger callback
		
		countryCallback(Nation.nations[countryIndex].name);
	}
	
	void OnClickDone()
	{
		// Taps on Done are ignored while either list is open.
		if (countryDropDownList.isOpen || regionDropDownList.isOpen)
			return;
		
		if (this.nation == null)
		{
			Alert.Show("Please select your nation.", Alert.Type.Ok, (Alert.Delegate)null);
			return;
		}
		
		if(region == null && nation.regions.Count > 0)
		{
			Alert.Show("Please select your region.", Alert.Type.Ok, (Alert.Delegate)null);
			return;
		}
		
		DoBack();
		if(onClickDone != null) onClickDone(nation, region);
	}
	
	void OnClickCancel()
	{
		DoBack();
		if(onClickCancel != null) onClickCancel();
	}
	
	public void OnClickCountryDropDownButton()
	{
		// Opening one list closes the other, so at most one is open.
		countryDropDownList.Toggle();
		
		if(regionDropDownList.isOpen)
			regionDropDownList.Toggle();
	}
	
	public void OnClickRegionDropDownButton()
	{
		regionDropDownList.Toggle();
		
		if(countryDropDownList.isOpen)
			countryDropDownList.Toggle();
	}
}
