/*
 * Saves a stack of menus under a string id and later rebuilds it. Each menu is reduced to its name
 * plus the non-null values of fields marked RestoreFromStash. Restoring creates a fresh menu by
 * that name, writes those values back and calls StashRestore. Pop pushes all rebuilt menus in one
 * call and empties the stash.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;


public class StashedMenu {
	public string menuName;
	public Dictionary<string, System.Object> fields;

	public StashedMenu(Menu menu) {
		Type type = menu.GetType();

		var fields = new Dictionary<string, System.Object>();
		// Public and non-public instance fields are both scanned; null values are skipped, so the
		// recreated menu keeps its own defaults for them.
		foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)) {
			if (Attribute.IsDefined(field, typeof(RestoreFromStash))) {
				var ob = field.GetValue(menu);
				if (ob != null) {
					fields.Add(field.Name, field.GetValue(menu));
				}
			}
		}

		this.menuName = menu.name;
		this.fields = fields;
	}

	public Menu ToMenu() {
		string name = menuName;
		var menu = MenuSystem.instance.CreateMenu<Menu>(name);
		Type type = menu.GetType();

		foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)) {
			if (fields.ContainsKey(field.Name)) {
				var ob = fields[field.Name];
				if (ob != null) {
					field.SetValue(menu, ob);
				}
			}
		}

		menu.StashRestore();

		return menu;
	}

	public override string ToString() {
		return menuName;
	}
}


public sealed class RestoreFromStash : System.Attribute {

}


public class MenuStackStash {
	private static readonly Dictionary<string, MenuStackStash> stashes = new Dictionary<string, MenuStackStash>();

	public List<StashedMenu> storedMenus { get; private set; }

	public static MenuStackStash GetStash(string id) {
		if (stashes.ContainsKey(id)) return stashes[id];
		// Creates and registers an empty stash the first time an id is requested.
		return stashes[id] = new MenuStackStash();
	}

	public void Stash(Stack<Menu> stack) {
		storedMenus = new List<StashedMenu>();
		// A Stack enumerates top-first, so Reverse stores the bottom menu at index 0.
		foreach (var menu in stack.Reverse()) {
			storedMenus.Add(new StashedMenu(menu));
		}
	}
	public void Pop() {
		if (storedMenus != null && storedMenus.Count > 0) {
			Debug.Log("Restore menus: " + ArrayUtil.ToString(storedMenus));
		}
		if ((storedMenus == null) || (storedMenus.Count == 0)) {
			Debug.LogWarning("No menu stash to restore!");
			MenuSystem.instance.Push("MainMenu");
			return;
		}

		// In case game scene is restarted, while Menus aren't being Retain()'d
		// Might break some other page somewhere
		MenuSystem.instance.gameObject.SetActive(true);
		Menu[] menus = new Menu[storedMenus.Count];
		for (int i = 0; i < storedMenus.Count; ++i) {
			var stored = storedMenus[i];
			var menu = stored.ToMenu();
			menus[i] = menu;
		}
		// Cleared so a second Pop finds nothing and falls back to MainMenu.
		storedMenus = null;


		MenuSystem.instance.Push(menus);
	}
}
