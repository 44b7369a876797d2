/*
 * Menu that shows a shared spinner while entered and hides it on exit; back, context and next
 * inputs do nothing.
 */
using System;
using UnityEngine;

public class SpinnerMenu : Menu
{
	private string text;
	private Action onCancel;

	private SharedActivityPopup spinner = new SharedActivityPopup();

	/// <summary>
	/// Call before OnEnter, which hands these stored values to the spinner.
	/// </summary>
	public void Init(string text, Action onCancel)
	{
		this.text = text;
		this.onCancel = onCancel;
	}

	public override void OnEnter()
	{
		spinner.Show(text, onCancel);
	}

	public override void OnExit()
	{
		spinner.Hide();
	}

	protected override void DoBack() { }
	protected override void DoContextMenu() { }
	protected override void DoNextMenu() { }
}
