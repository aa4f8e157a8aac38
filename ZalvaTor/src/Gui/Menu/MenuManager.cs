/*
 * Runs menus as a stack of instances under a "Menu" child of the GUI transform. Only the top
 * menu's object is active. Pushing a menu hides the HUD and the previous top, calls `OnStacked`,
 * and with `clearMenuStack` first empties the stack. Popping calls `OnUnstacked` and shows the new
 * top; an empty stack shows the HUD again and unpauses. Escape pops, and with no menu open it
 * brings up the pause menu.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ZalvaTor.Core;
using ZalvaTor.Core.Managers;
using ZalvaTor.Gui.Hud;

namespace ZalvaTor.Gui.Menu {
	
	public class MenuManager : Manager<MenuManager> {

		public Menu StartingMenu;
		public Menu PauseMenu;
		
		public List<Menu> MenuPrefabs = new List<Menu>();
		
		public Menu ActiveMenu {
			get {
				return menuStack.Count > 0 ? menuStack.Peek() : null;
			}
		}
		
		public Transform MenuTransform { get; protected set; }

		/// <summary>
		/// Every prefab is instantiated inactive before the starting menu is looked up. This
		/// matters because `ActivateMenu(Type)` finds menus only among existing children.
		/// </summary>
		protected override void AwakeManager() {
			MenuTransform = VerifyTransformChild(CoreTransforms.Gui, "Menu");
			Vector3 pos = MenuTransform.localPosition;
			pos.z = 5;
			MenuTransform.localPosition = pos;

			foreach(Menu prefab in MenuPrefabs) {
				InstantiateMenu(prefab);
			}
			if(StartingMenu != null) {
				ActivateMenu(StartingMenu.GetType());
			}
		}

		public Menu InstantiateMenu(Menu menuPrefab) {
			// Returns null both for a null prefab and when a menu of the same type already exists.
			if(menuPrefab == null || GetMenu(menuPrefab.GetType()) != null) {
				return null;
			}
			
			Menu menuInstance = (Menu)Instantiate(menuPrefab);
			menuInstance.transform.parent = MenuTransform;
			menuInstance.transform.position = MenuTransform.position;
			menuInstance.transform.rotation = MenuTransform.rotation;
			menuInstance.gameObject.SetActive(false);
			return menuInstance;
		}

		protected override void StartManager() {
			if(StartingMenu != null) {
				ActivateMenu(StartingMenu.GetType());
			}
		}
		
		private Stack<Menu> menuStack = new Stack<Menu>();
		
		protected override void UpdateManager() {
			// With no menu open, Back is allowed only if a HUD manager exists, where it opens the
			// pause menu. Otherwise the top menu's `disableBackButton` decides.
			bool allowBack = ActiveMenu == null ? HudManager.Instance != null : !ActiveMenu.disableBackButton;
			
			if(UnityEngine.Input.GetKeyDown(KeyCode.Escape) && allowBack) {
				DeactivateMenu();
			}
		}

		public void ActivateMenu<T>() where T : Menu {
			ActivateMenu(typeof(T));
		}
		
		public void ActivateMenu(Type type) {
			Menu menu = GetMenu(type);
			if(menu != null) {
				ActivateMenu(menu);
			}
			else {
				Debug.LogWarning("Unable to activate menu \"" + type.Name + "\" because it couldn't be found.");
			}
		}
		
		public void ActivateMenu(Menu menu) {
			if(menu == null) {
				Debug.LogWarning("Unable to activate menu because it is null.");
				return;
			}
			
			// Clearing happens before the push, so the new menu ends up alone on the stack.
			if(menu.clearMenuStack) {
				EraseStack();
			}
			
			SetHudEnabled(false);
			
			if(ActiveMenu != null) {
				ActiveMenu.gameObject.SetActive(false);
			}
			menuStack.Push(menu);
			menu.gameObject.SetActive(true);
			menu.OnStacked();
		}
		
		public void ActivatePauseMenu() {
			// Uses the scene instance found by type, not the prefab reference. With no `PauseMenu`
			// set it passes null, which only logs a warning.
			ActivateMenu(PauseMenu != null ? GetMenu(PauseMenu.GetType()) : null);
		}

		/// <summary>
		/// With an empty stack this opens the pause menu instead of popping and returns null.
		/// </summary>
		public Menu DeactivateMenu() {			
			if(menuStack.Count == 0) {
				ActivatePauseMenu();
				return null;
			}

			Menu deactivated = menuStack.Pop();
			deactivated.gameObject.SetActive(false);
			deactivated.OnUnstacked();

			if(ActiveMenu != null) {
				ActiveMenu.gameObject.SetActive(true);
			}

			// Leaving the last menu shows the HUD and unpauses the game.
			if(menuStack.Count == 0) {
				SetHudEnabled(true);
				AwesomeCore.Instance.SetPaused(false);
			}
			
			return deactivated;
		}
		
		public Menu GetMenu(Type type) {
			// The `true` argument includes inactive children, which matters because every menu but
			// the top one is inactive.
			Component[] menus = MenuTransform.GetComponentsInChildren(type, true);
			if(menus.Length > 0) {
				return (Menu)menus[0];
			}
			return null;
		}
		
		public T GetMenu<T>() where T : Menu {
			Menu menu = GetMenu(typeof(T));
			return (menu != null) ? (T)menu : default(T);
		}
		
		public void SetHudEnabled(bool enabled) {
			HudManager hudManager = HudManager.Instance;
			if(hudManager != null) {
				hudManager.SetHudEnabled(enabled);
			}
		}
		
		public void EraseStack() {
			// Pops the top menu first, so it gets OnUnstacked once here; the rest are hidden and
			// notified in the loop. An empty stack has nothing to pop.
			if(menuStack.Count > 0) {
				DeactivateMenu();
			}
			foreach(Menu menu in menuStack) {
				menu.gameObject.SetActive(false);
				menu.OnUnstacked();
			}
			menuStack.Clear();
		}
		
	}
	
}
