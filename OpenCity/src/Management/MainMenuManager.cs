using UnityEngine;
using ZalvaTor.Core.Managers;

namespace OpenCity.Management {

	/// <summary>
	/// Main menu gui manager.
	/// </summary>
	public class MainMenuManager : Manager<MainMenuManager> {

		/// <summary>
		/// Adds no setup of its own on awake.
		/// </summary>
		void Awake() {
		}
	}
}
