/*
 * Pages through a list of messages one at a time. Start and OnEnter reset to page 0. Each Next
 * click advances and redraws the message, the page counter and the visible button. Clicking past
 * the last page reports an action to popupDelegate, or pops the popup when no delegate is set. The
 * back key reports backAction the same way and does nothing while it is null. Show creates the
 * popup from a prefab, fills the optional caption and back action, and pushes it.
 */
using UnityEngine;

public class MultiMessagePopup : Popup
{
	public delegate void Delegate(MultiMessagePopup popup, string action);

	public const string ActionClose = "Close";

	public string backAction;

	public MultiMessagePopup.Delegate popupDelegate;

	[SerializeField]
	private UILabel captionLabel;

	[SerializeField]
	private UILabel messageLabel;

	[SerializeField]
	private UILabel pageCountLabel;

	[SerializeField]
	private PopupButton finalPageButton;

	[SerializeField]
	private PopupButton nextButton;

	[SerializeField]
	private string[] messages;

	private int numPages;

	/// <summary>
	/// Stays -1 until Start. ShowCurrentMessage skips any page outside 0..numPages-1.
	/// </summary>
	private int curPage = -1;

	protected string[] Messages
	{
		set
		{
			this.messages = value;
		}
	}

	public string caption
	{
		get
		{
			return this.captionLabel.text;
		}
		set
		{
			this.captionLabel.text = value;
		}
	}

	private string message
	{
		get
		{
			return this.messageLabel.text;
		}
		set
		{
			this.messageLabel.text = value;
			BoxCollider component = this.messageLabel.GetComponent<BoxCollider>();
			// Sizes the label's collider to the printed text height at a fixed width of 750.
			component.size = new Vector3(750f, this.messageLabel.printedSize.y, 1f);
		}
	}

	protected override void Start()
	{
		base.Start();
		this.numPages = this.messages.Length;
		this.curPage = 0;
		this.Apply();
	}

	public override void OnEnter()
	{
		this.Reset();
	}

	private void OnClickNext(MenuButton.ClickEvent e)
	{
		this.curPage++;
		if (this.curPage >= this.messages.Length)
		{
			// The action passed on is the button's first click argument, or null if it has none.
			if (e.arguments == null || e.arguments.Count <= 0)
			{
				this.CallDelegate(null);
			}
			else
			{
				this.CallDelegate(e.arguments[0]);
			}
		}
		else
		{
			this.Apply();
		}
	}

	protected void Apply()
	{
		this.ShowCurrentMessage();
		this.ShowPageCount();
		this.ShowFinalOrNextButton();
	}

	protected void Reset()
	{
		this.curPage = 0;
		this.Apply();
	}

	protected void ShowCurrentMessage()
	{
		if (this.curPage >= 0 && this.curPage < this.numPages)
		{
			this.messageLabel.text = this.messages[this.curPage];
		}
	}

	protected void ShowPageCount()
	{
		if (this.pageCountLabel != null)
		{
			this.pageCountLabel.text = string.Format("{0}/{1}", this.curPage + 1, this.numPages);
			this.pageCountLabel.gameObject.SetActive(this.numPages > 1);
		}
	}

	protected void ShowFinalOrNextButton()
	{
		if (this.finalPageButton != null)
		{
			// With one page, curPage 0 equals numPages-1, so the final button shows at once.
			bool flag = this.curPage == this.numPages - 1;
			this.finalPageButton.gameObject.SetActive(flag);
			this.nextButton.gameObject.SetActive(!flag);
			if (this.pageCountLabel != null)
			{
				// Overrides ShowPageCount so the counter is hidden on the last page, e.g. on 3/3.
				this.pageCountLabel.gameObject.SetActive(!flag);
			}
		}
	}

	protected override void DoBack()
	{
		if (this.backAction != null)
		{
			this.CallDelegate(this.backAction);
		}
	}

	private void CallDelegate(string action)
	{
		if (this.popupDelegate != null)
		{
			this.popupDelegate(this, action);
		}
		else
		{
			PopupSystem.instance.Pop(null);
		}
	}

	public static MultiMessagePopup Show(string popupPrefabName, MultiMessagePopup.Delegate doneDelegate)
	{
		return MultiMessagePopup.Show(popupPrefabName, doneDelegate, null, null);
	}

	public static MultiMessagePopup Show(string popupPrefabName, MultiMessagePopup.Delegate doneDelegate, string caption, string backAction)
	{
		MultiMessagePopup multiMessagePopup = PopupSystem.instance.CreatePopup<MultiMessagePopup>(popupPrefabName);
		if (caption != null)
		{
			multiMessagePopup.caption = caption;
		}
		multiMessagePopup.popupDelegate = doneDelegate;
		if (backAction != null)
		{
			multiMessagePopup.backAction = backAction;
		}
		PopupSystem.instance.Push(new Popup[]
		{
			multiMessagePopup
		});
		return multiMessagePopup;
	}
}
