/*
 * Singleton owning the popup stack through a MenuStack on the same object. Each Push or Pop
 * disables popup input and sets isTransitioning, and MenuStack's finished-transition event clears
 * both, so Popup.Update skips keys mid-animation. The popup camera is enabled only while input is
 * enabled and MasterInput.popupBlocksAllInput is false. The menu system refreshes its own input
 * state after each push and when the stack becomes empty.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(MenuStack))]
public class PopupSystem : MonoSingleton<PopupSystem>
{
	[SerializeField]
	private UICamera popupCamera;

	[SerializeField]
	private GameObject background;

	private MenuStack menuStack;

	private bool isTransitioning;

	private bool m_inputEnabled = true;

	public bool inputEnabled
	{
		get
		{
			return this.m_inputEnabled;
		}
		set
		{
			this.m_inputEnabled = value;
			this.UpdateInputEnabledState();
		}
	}

	protected override void Init()
	{
		this.menuStack = base.GetComponent<MenuStack>();
		this.menuStack.onFinishedTransition += new MenuStack.OnFinishedTransitionDelegate(this.OnFinishedTransition);
		base.gameObject.SetActive(false);
		if (this.background)
		{
			this.background.SetActive(true);
		}
		this.UpdateInputEnabledState();
	}

	public T CreatePopup<T>(string name) where T : Popup
	{
		UnityEngine.Object original = GameResources.LoadPrefab(name);
		// Renaming the instance to the prefab name drops Unity's "(Clone)" suffix.
		GameObject gameObject = UnityEngine.Object.Instantiate(original) as GameObject;
		gameObject.name = original.name;
		T component = gameObject.GetComponent<T>();
		return component;
	}

	public void Push(string name)
	{
		Popup menu = this.CreatePopup<Popup>(name);
		this.Push(new Popup[]
		{
			menu
		});
	}

	public void Push(params Popup[] popups)
	{
		this.Push((Action<Popup>)null, popups);
	}

	public void Push(Action<Popup> onPushFinished, params Popup[] popups)
	{
		this.inputEnabled = false;
		if (this.menuStack.IsEmpty())
		{
			// Hooked only when a popup goes onto an empty stack.
			this.menuStack.onBecomeEmptyDelegate = new MenuStack.OnBecomeEmptyDelegate(this.AllPopupsDisappeared);
		}
		this.isTransitioning = true;
		this.menuStack.Push(delegate(Menu m)
		{
			if (onPushFinished != null)
			{
				// This cast throws if the finished menu is not a Popup.
				onPushFinished((Popup)m);
			}
		}, popups);
		MonoSingleton<MenuSystem>.instance.UpdateInputEnabledState();
	}

	public void Pop(Action<Popup> onPopFinished = null)
	{
		this.inputEnabled = false;
		this.isTransitioning = true;
		Action<Menu> onFinished = delegate(Menu m)
		{
			if (onPopFinished != null)
			{
				onPopFinished((Popup)m);
			}
		};
		this.menuStack.Pop(onFinished);
	}

	public Popup Peek()
	{
		Menu menu = this.menuStack.Peek();
		return menu as Popup;
	}

	public bool IsEmpty()
	{
		return this.menuStack.IsEmpty();
	}

	public bool IsActive()
	{
		return base.gameObject.activeSelf;
	}

	public void UpdateInputEnabledState()
	{
		bool enabled = this.m_inputEnabled && !MasterInput.popupBlocksAllInput;
		if (this.popupCamera)
		{
			this.popupCamera.enabled = enabled;
		}
	}

	private void OnFinishedTransition()
	{
		this.inputEnabled = true;
		this.isTransitioning = false;
	}

	private void AllPopupsDisappeared()
	{
		MonoSingleton<MenuSystem>.instance.UpdateInputEnabledState();
	}

	public bool IsTransitioning()
	{
		return this.isTransitioning;
	}
}
