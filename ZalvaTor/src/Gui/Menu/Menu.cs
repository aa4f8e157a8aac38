/*
 * Base for stackable menus. Its two flags are read by `MenuManager`, which calls the hooks when a
 * menu is pushed or popped.
 */
using UnityEngine;
using ZalvaTor.Core.Managers;

namespace ZalvaTor.Gui.Menu {
	public abstract class Menu : MonoBehaviour {
		
		public bool disableBackButton = false;
		public bool clearMenuStack = false;
		
		public virtual void OnStacked() {
		}
		
		public virtual void OnUnstacked() {
		}
		
	}
	
}
