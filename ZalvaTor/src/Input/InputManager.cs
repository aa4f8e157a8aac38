/*
 * Exposes named buttons that on-screen GUI buttons or, in the editor, Unity's input axes can
 * drive. GUI buttons register under a name. Their press and release events update `buttonsDown`,
 * and a change from up to down adds the name to `clicked`. `clicked` is emptied in `LateUpdate`,
 * so `IsClicked` reports a click during the frame it happened. Awake turns on the gyroscope and
 * multitouch, and quitting turns the gyroscope off.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ZalvaTor.Core.Managers;
using ZalvaTor.Gui.Components;

namespace ZalvaTor.Input {
	public class InputManager : Manager<InputManager> {
		
		protected override void AwakeManager() {
			// Keyboard and axis input is merged in only when running in the editor.
			useKeys = Application.isEditor;						
			
			if(!UnityEngine.Input.gyro.enabled) {
				UnityEngine.Input.gyro.enabled = true;
			}

			UnityEngine.Input.multiTouchEnabled = true;
		}
		
		bool useKeys;
		
		private Dictionary<Button, string> buttons = new Dictionary<Button, string>();
		/// <summary>
		/// Only names in this dictionary are tracked. `SetDown` ignores any other name.
		/// </summary>
		private Dictionary<string, bool> buttonsDown = new Dictionary<string, bool>();
		private HashSet<string> clicked = new HashSet<string>();
		
		/// <summary>
		/// Runs after all normal `Update` calls, so code in `Update` sees a click for one frame.
		/// </summary>
		void LateUpdate() {
			if(clicked.Count > 0) {
				clicked.Clear();
			}
		}
		
		public void RegisterButton(string name, Button button) {
			// Several buttons may share one name. They all write the same down state, so the last
			// one to change wins.
			buttons[button] = name;
			if(!buttonsDown.ContainsKey(name)) {
				buttonsDown[name] = false;
			}
			button.OnPressedDown += OnButtonStateChanged;
			button.OnPressedUp += OnButtonStateChanged;
			button.onDestroy += OnButtonDestroy;
		}
		
		void OnButtonStateChanged(GuiComponent sender) {
			Button btn = (Button)sender;
			string name = buttons[btn];
			SetDown(name, btn.IsDown);
		}
		
		void OnButtonDestroy(GuiComponent sender) {
			Button btn = (Button)sender;
			buttons.Remove(btn);
		}
		
		public bool IsDown(string name) {
			if(useKeys) {
				// In the editor a name counts as down if either the Unity input axis or a
				// registered GUI button holds it. A name no GUI button registered uses the axis
				// alone.
				return (buttonsDown.ContainsKey(name)) ? UnityEngine.Input.GetButton(name) || buttonsDown[name] : UnityEngine.Input.GetButton(name);
			}
			else {
				return (buttonsDown.ContainsKey(name)) ? buttonsDown[name] : false;
			}
		}
		
		public bool IsClicked(string name) {
			if(useKeys) {
				return UnityEngine.Input.GetButtonDown(name) || clicked.Contains(name);
			}
			else {
				return clicked.Contains(name);
			}
		}
		
		public void SetDown(string name, bool down) {
			if(!buttonsDown.ContainsKey(name)) {
				return;
			}
			// Only an up-to-down change counts as a click, so a repeated `SetDown(name, true)`
			// adds nothing.
			if(!buttonsDown[name] && down) {
				clicked.Add(name);
			}			
			buttonsDown[name] = down;
		}

		protected virtual void OnApplicationQuit() {
			UnityEngine.Input.gyro.enabled = false;
		}
		
	}
	
}
