/*
 * Replaces the inherited message list with the one matching the device language before the base
 * popup starts; with no match or no localizations, the messages already set stay.
 */
using System;
using UnityEngine;

public class LocalizedMultiMessagePopup : MultiMessagePopup
{
	[Serializable]
	public class MessageLanguage
	{
		public SystemLanguage language;
		public string[] messages;
	}
	
	[SerializeField] MessageLanguage[] localizations;
	
	protected override void Start()
	{
		if(localizations != null)
		{
			SystemLanguage language = Application.systemLanguage;
			
			// Portuguese devices get the Spanish entry.
			if(language == SystemLanguage.Portuguese) language = SystemLanguage.Spanish;
			
			for(int i = 0;i < localizations.Length;i++)
			{
				if(localizations[i].language == language)
				{
					Messages = localizations[i].messages;
					break;
				}
			}
		}
		
		base.Start();
	}
}
