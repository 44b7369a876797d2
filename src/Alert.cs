/*
 * Shows modal message popups through the popup system and routes the pressed button's action
 * string back to the caller. The Show overloads only fill in defaults and wrap the callback in
 * Alert.Delegate. They all end in the overload taking explicit buttons, which creates the
 * MessagePopup, adds the buttons, sets the back action and pushes the popup. Type picks a preset
 * button set, while ShowError and ShowNetworkError build the message text first and then go
 * through Show.
 */
using System;
using System.Text;
using Drasania.Net;

public static class Alert
{
	/// <summary>
	/// A button's visible label, plus the action string passed back to the callback when it is
	/// pressed.
	/// </summary>
	public struct Button
	{
		public string label;

		public string action;

		public Button(string label, string action)
		{
			this.label = label;
			this.action = action;
		}
	}

	/// <summary>
	/// Holds either a parameterless callback or one taking the popup and action, so both styles
	/// share one path. When built from a null callback, Run does nothing.
	/// </summary>
	public class Delegate
	{
		private Action noArgs;

		private Action<MessagePopup, string> withArgs;

		public Delegate(Action noArgs)
		{
			this.noArgs = noArgs;
		}

		public Delegate(Action<MessagePopup, string> withArgs)
		{
			this.withArgs = withArgs;
		}

		public void Run(MessagePopup popup, string action)
		{
			if (this.noArgs != null)
			{
				this.noArgs();
			}
			if (this.withArgs != null)
			{
				this.withArgs(popup, action);
			}
		}
	}

	public enum Type
	{
		Ok,
		OkCancel,
		YesNo,
		Popup,
		PopupWithImage
	}

	/// <summary>
	/// Action strings used by the preset button sets; compare a callback's action argument against
	/// these.
	/// </summary>
	public const string ActionOk = "确认";

	public const string ActionCancel = "取消";

	public const string ActionYes = "是";

	public const string ActionNo = "否";

	/// <summary>
	/// Marked obsolete with the error flag set, so any call to it fails to compile.
	/// </summary>
	[Obsolete("Not allowed in release mode!", true)]
	public static MessagePopup Show(Exception exception)
	{
		string message = exception.ToString();
		return Alert.Show("Error! Please report this message:", message, Alert.Type.Ok, (Alert.Delegate)null);
	}

	public static MessagePopup Show(string message, Alert.Type type, Action onFinished)
	{
		return Alert.Show(message, type, new Alert.Delegate(onFinished));
	}

	public static MessagePopup Show(string message, Alert.Type type, Action<MessagePopup, string> onFinished)
	{
		return Alert.Show(message, type, new Alert.Delegate(onFinished));
	}

	public static MessagePopup Show(string message, Alert.Type type = Alert.Type.Ok, Alert.Delegate onFinished = null)
	{
		return Alert.Show(null, message, type, onFinished);
	}

	public static MessagePopup Show(string caption, string message, Alert.Type type, Action onFinished)
	{
		return Alert.Show(caption, message, type, new Alert.Delegate(onFinished));
	}

	public static MessagePopup Show(string caption, string message, Alert.Type type, Action<MessagePopup, string> onFinished)
	{
		return Alert.Show(caption, message, type, new Alert.Delegate(onFinished));
	}

	/// <summary>
	/// Logs the caption and message before showing the popup, leaving out the caption when it is
	/// empty.
	/// </summary>
	public static MessagePopup Show(string caption, string message, Alert.Type type = Alert.Type.Ok, Alert.Delegate onFinished = null)
	{
		if (string.IsNullOrEmpty(caption))
		{
			UnityEngine.Debug.Log(message);
		}
		else
		{
			UnityEngine.Debug.Log(caption + ": " + message);
		}
		// Popup and PopupWithImage have no case of their own, so they fall to default and get a
		// single Ok button, like Type.Ok. Each button uses the same string as its label and its
		// action. The back action is the declining button's action (No or Cancel), or the lone Ok.
		switch (type)
		{
		case Alert.Type.Ok:
		default:
			return Alert.Show(caption, message, onFinished, false, "确认", new Alert.Button[]
			{
				new Alert.Button("确认", "确认")
			});
		case Alert.Type.YesNo:
			return Alert.Show(caption, message, onFinished, false, "否", new Alert.Button[]
			{
				new Alert.Button("是", "是"),
				new Alert.Button("否", "否")
			});
		case Alert.Type.OkCancel:
			return Alert.Show(caption, message, onFinished, false, "取消", new Alert.Button[]
			{
				new Alert.Button("确认", "确认"),
				new Alert.Button("取消", "取消")
			});
		}
	}

	public static MessagePopup Show(string caption, string message, Action onFinished, bool enableCloseButton, string backAction, params Alert.Button[] buttons)
	{
		return Alert.Show(caption, message, new Alert.Delegate(onFinished), enableCloseButton, backAction, buttons);
	}

	public static MessagePopup Show(string caption, string message, Action<MessagePopup, string> onFinished, bool enableCloseButton, string backAction, params Alert.Button[] buttons)
	{
		return Alert.Show(caption, message, new Alert.Delegate(onFinished), enableCloseButton, backAction, buttons);
	}

	public static MessagePopup Show(string caption, string message, Alert.Delegate onFinished, bool enableCloseButton, string backAction, params Alert.Button[] buttons)
	{
		MessagePopup messagePopup = MonoSingleton<PopupSystem>.instance.CreatePopup<MessagePopup>("MessagePopup");
		messagePopup.caption = caption;
		messagePopup.message = message;
		// The top popup is popped before onFinished runs, so the callback sees this alert already
		// removed from the popup stack.
		messagePopup.popupDelegate = delegate(MessagePopup p, string action)
		{
			MonoSingleton<PopupSystem>.instance.Pop(null);
			if (onFinished != null)
			{
				onFinished.Run(p, action);
			}
		};
		messagePopup.EnableCloseButton(enableCloseButton);
		for (int i = 0; i < buttons.Length; i++)
		{
			messagePopup.AddButton(buttons[i].label, buttons[i].action);
		}
		messagePopup.backAction = backAction;
		MonoSingleton<PopupSystem>.instance.Push(new Popup[]
		{
			messagePopup
		});
		return messagePopup;
	}

	public static MessagePopup ShowError(string message, string errorDetails, Alert.Type type, Action onFinished)
	{
		return Alert.ShowError(message, errorDetails, type, new Alert.Delegate(onFinished));
	}

	public static MessagePopup ShowError(string message, string errorDetails, Alert.Type type, Action<MessagePopup, string> onFinished)
	{
		return Alert.ShowError(message, errorDetails, type, new Alert.Delegate(onFinished));
	}

	public static MessagePopup ShowError(string message, string errorDetails, Alert.Type type = Alert.Type.Ok, Alert.Delegate onFinished = null)
	{
		// Passes an empty caption, which Show treats like null when logging.
		return Alert.ShowError(string.Empty, message, errorDetails, type, onFinished);
	}

	public static MessagePopup ShowError(string caption, string message, string errorDetails, Alert.Type type, Action onFinished)
	{
		return Alert.ShowError(caption, message, errorDetails, type, new Alert.Delegate(onFinished));
	}

	public static MessagePopup ShowError(string caption, string message, string errorDetails, Alert.Type type, Action<MessagePopup, string> onFinished)
	{
		return Alert.ShowError(caption, message, errorDetails, type, new Alert.Delegate(onFinished));
	}

	public static MessagePopup ShowError(string caption, string message, string errorDetails, Alert.Type type = Alert.Type.Ok, Alert.Delegate onFinished = null)
	{
		// Joins the message and the details. For example, message "Failed" and details "timeout"
		// give "Failed\n\n--- Error Details ---\ntimeout". When only one of them is present, that
		// text is shown alone, with no header or blank lines.
		StringBuilder stringBuilder = new StringBuilder();
		bool flag = !string.IsNullOrEmpty(message);
		if (flag)
		{
			stringBuilder.Append(message);
			if (!string.IsNullOrEmpty(errorDetails))
			{
				stringBuilder.Append("\n\n");
			}
		}
		if (!string.IsNullOrEmpty(errorDetails))
		{
			if (flag)
			{
				stringBuilder.Append("--- Error Details ---\n");
			}
			stringBuilder.Append(errorDetails);
		}
		return Alert.Show(caption, stringBuilder.ToString(), type, onFinished);
	}

	public static MessagePopup ShowNetworkError(ResponseStatus status, string errorDetails, string userMessage)
	{
		// For WWW_ERROR the offline hint is appended and the details are dropped, so the user sees
		// only the message.
		if (status == ResponseStatus.WWW_ERROR)
		{
			userMessage += " Your Internet connection appears to be offline.";
			errorDetails = null;
		}
		return Alert.ShowError(userMessage, errorDetails, Alert.Type.Ok, (Alert.Delegate)null);
	}
}
