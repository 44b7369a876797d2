/*
 * Collects a username, checks it locally for length and characters and then asks TurboNet whether
 * it is free, showing the result in a status label and text colour. Edits and SetDefaultText go
 * through OnSubmit, which restarts a one-second delay before the check so rapid typing triggers
 * one request. OnClickDone runs the same check immediately and closes and reports the typed value
 * only when the server says it is available.
 */
using String = System.String;
using UnityEngine;

using System;

using Drasania;
using Drasania.Net;

public class LoginFlowUsername : Popup
{
	public Action<String> onClickDone;
	public Action onClickCancel;
	
	[SerializeField] UILabel statusLabel;
	[SerializeField] UIInput inputField;
	
	String storedUsername;

	private static readonly int minLength = 3;
	private static readonly int maxLength = 15;
	private static readonly string validUsernamesChars = "abcdefghijklmnopqrstuvwxyz-_0123456789";
  
	void Awake()
	{
		// Caps typing at maxLength so the field cannot exceed the 15-character limit.
		inputField.characterLimit = maxLength;
	}
	
	public void SetDefaultText(string defaultUsername)
	{
		if(!string.IsNullOrEmpty(defaultUsername))
		{
			// A too-long default is cut to 15 characters and kept only if it then passes
			// validation; the check runs either way.
			if(defaultUsername.Length > maxLength)
				defaultUsername = defaultUsername.Substring(0, maxLength);

			if (ValidateString(defaultUsername, validUsernamesChars))
				inputField.value = defaultUsername;
		}
		
		OnSubmit();
	}
		
	void OnClickDone()
	{
		this.CheckInput(delegate(bool available)
		{
			if (available)
			{
				DoBack();
				if (onClickDone != null)
					onClickDone(inputField.value);
			}
			else
			{
				Alert.Show(@"Username is not valid", Alert.Type.Ok, (Alert.Delegate)null);
			}
		}, false);
	}
	
	void OnClickCancel()
	{
		DoBack();
		if(onClickCancel != null) onClickCancel();
	}
	
	public void OnChanged()
	{
		// While the on-screen keyboard is up, the last non-empty value is remembered; Update
		// writes it back into the field once the keyboard hides.
		if(!string.IsNullOrEmpty(inputField.value) && TouchScreenKeyboard.visible) storedUsername = inputField.value; 
	}
	
	protected override void Update()
	{
		if(!TouchScreenKeyboard.visible && storedUsername != null) 
		{
			inputField.value = storedUsername;
			storedUsername = null;
		}
	}
	
	public void OnSubmit()
	{
		statusLabel.text = "Processing...";
		inputField.label.color = Color.white;
		
		this.CancelInvoke("CheckInput");
		this.Invoke("CheckInput", 1.0f);
	}
	
	public static bool ValidateString(string s, string validChars)
	{
		if (s == null || s.Length < minLength || s.Length > maxLength)
			return false;
		
		// Lower-cases, then trims every leading allowed character, so the result is empty only if
		// all were allowed: "Bob_1" becomes "bob_1" then "", while "bo b" leaves " b".
		return string.IsNullOrEmpty(s.ToLower().TrimStart(validChars.ToCharArray()));
	}

	private bool isValid(string username)
	{
		if (username.Length < minLength)
		{
			statusLabel.text = "Too short. Minimum length is " + minLength + ".";
			inputField.label.color = Color.red;
			return false;
		}
		
		if (username.Length > maxLength)
		{
			statusLabel.text = "Too long. Maximum length is " + maxLength + ".";
			inputField.label.color = Color.red;
			return false;
		}

		if (!LoginFlowUsername.ValidateString(username, validUsernamesChars))
		{
			statusLabel.text = "Invalid characters.";
			inputField.label.color = Color.red;
			return false;
		}

		return true;
	}

	private void CheckInput()
	{
		CheckInput(delegate(bool b) {}, true);
	}

	private void CheckInput(Action<bool> action, bool isTyping)
	{
		string username = inputField.label.text;
		
		if (!isValid(username))
		{
			action(false);
			return;
		}

		// The second argument is false for the debounced typing check and true for Done.
		MonoSingleton<TurboNet>.instance.IsUsernameAvailable(username, !isTyping, delegate (string alternateUsername, bool available)
		{
			if(available)
			{
				statusLabel.text = "Available";
				inputField.label.color = Color.green;
				action(true);
			}
			else
			{
				if (null != alternateUsername)
					statusLabel.text = "Not available, try '" + alternateUsername + "'";
				else
					statusLabel.text = "Not available";
					
				inputField.label.color = Color.yellow;
				action(false);
			}
		}, delegate (ResponseStatus status, string errorMessage)
		{
			action(false);
			
			if (ResponseStatus.WRONG_PARAMETERS == status)
			{
				statusLabel.text = "Invalid characters.";
				inputField.label.color = Color.red;
			}
			else
			{
				Debug.Log("IsUsernameAvailable failed: " + errorMessage);
				statusLabel.text = "Failed. Retrying...";
				inputField.label.color = Color.white;
				// Errors other than WRONG_PARAMETERS schedule another check three seconds later.
				this.Invoke("CheckInput", 3.0f);
			}
		});
	}
}
