using UnityEngine;
using System.Collections.Generic;
using ZalvaTor.Core.Managers;
using ZalvaTor.Props.Vehicles.Cars.AdvancedCar;
using OpenCity.Management.CarManagement;

namespace OpenCity.Management {

	/// <summary>
	/// Car garage manager.
	/// </summary>
	public class GarageManager : Manager<GarageManager> {
		
		/// <summary>
		/// Car event handler.
		/// </summary>
		public delegate void CarEventHandler(AdvancedCar car);

		//=====================================
		// EVENTS
		//=====================================

		/// <summary>
		/// Occurs when the selected car changes.
		/// </summary>
		public event CarEventHandler OnSelectedCarChanged;

		/// <summary>
		/// Occurs when a car is unlocked.
		/// </summary>
		public event CarEventHandler OnCarUnlocked;

		//=====================================
		// PUBLIC ATTRIBUTES
		//=====================================

		/// <summary>
		/// The car database.
		/// </summary>
		public CarDatabase CarDatabase;

		//=====================================
		// PRIVATE ATTRIBUTES
		//=====================================

		/// <summary>
		/// The key segment for garage player prefs.
		/// </summary>
		private string ppKeySegGarage = "GARAGE";

		/// <summary>
		/// The key segment for car unlocked player prefs.
		/// </summary>
		private string ppKeySegUnlocked = "CARUNLOCKED";

		/// <summary>
		/// The key segment for selected car player pref.
		/// </summary>
		private string ppKeySegSelectedCar = "SELECTEDCAR";

		/// <summary>
		/// The car prefabs indexed by car ID.
		/// </summary>
		private Dictionary<string, AdvancedCar> carPrefabsByID;

		/// <summary>
		/// The car IDs indexed by car prefab.
		/// </summary>
		private Dictionary<AdvancedCar, string> carIDsByPrefab;

		//=====================================
		// UNITY MONOBEHAVIOUR LIFECYCLE
		//=====================================

		/// <summary>
		/// Does on awake manager.
		/// </summary>
		protected override void AwakeManager() {
			// Initializes car prefabs by ID
			carPrefabsByID = new Dictionary<string, AdvancedCar>();
			// Both maps require unique keys, so Add throws if two database cars share an ID or the
			// same prefab is listed twice.
			carIDsByPrefab = new Dictionary<AdvancedCar, string>();

			// Indexes the cars of the database
			foreach (AdvancedCar car in CarDatabase.Cars) {
				carPrefabsByID.Add(car.ID, car);
				carIDsByPrefab.Add(car, car.ID);
			}

			// Unlocks the default car 001 Rebel (default car)
			bool unlocked = this.IsCarUnlocked("REBEL_001");
			// Runs on every awake, so the starter car stays unlocked even if its pref was set to
			// 0. It also raises OnCarUnlocked if a handler is already attached.
			this.SetCarUnlocked("REBEL_001", true);

			// Sets the first selected car
			if (!unlocked) {
				this.SetSelectedCarID("REBEL_001");
			}
		}

		//=====================================
		// PUBLIC METHODS
		//=====================================
		
		/// <summary>
		/// Gets the car ID from the specified prefab.
		/// </summary>
		/// <returns>The car ID.</returns>
		/// <param name="carPrefab">Car prefab.</param>
		public string GetCarIDByPrefab(AdvancedCar carPrefab) {
			// Returns null with a warning for unknown prefabs, and callers pass that null on as an
			// ID. A null prefab makes ContainsKey throw.
			if (!this.carIDsByPrefab.ContainsKey(carPrefab)) {
				Debug.LogWarning("Unable to find ID of car \"" + carPrefab.name + "\".");
				return null;
			}
			else {
				return this.carIDsByPrefab[carPrefab];
			}
		}
		
		/// <summary>
		/// Gets the car prefab by ID.
		/// </summary>
		/// <returns>The car prefab.</returns>
		/// <param name="carID">Car ID.</param>
		public AdvancedCar GetCarPrefabByID(string carID) {
			// Unknown IDs, including the empty string from an unset selection, log a warning and
			// return null. A null ID makes ContainsKey throw.
			if (!this.carPrefabsByID.ContainsKey(carID)) {
				Debug.LogWarning("Unable to find car with ID \"" + carID + "\".");
				return null;
			}
			else {
				return this.carPrefabsByID[carID];
			}
		}

		/// <summary>
		/// Determines whether the car with the specified ID is unlocked.
		/// </summary>
		/// <returns><c>true</c> if the specified ID is unlocked; otherwise, <c>false</c>.</returns>
		/// <param name="carID">The car ID.</param>
		public bool IsCarUnlocked(string carID) {
			// A missing key defaults to 0, so cars are locked until set, and only a stored value
			// of exactly 1 counts as unlocked.
			int unlocked = PlayerPrefs.GetInt(this.GetCarUnlockedKey(carID), 0);
			return unlocked == 1;
		}

		/// <summary>
		/// Sets the unlocked state of the specified car prefab.
		/// </summary>
		/// <param name="carPrefab">The car prefab.</param>
		/// <param name="unlocked">The unlocked state.</param>
		public void SetCarUnlocked(AdvancedCar carPrefab, bool unlocked) {
			string carID = this.GetCarIDByPrefab(carPrefab);
			this.SetCarUnlocked(carID, unlocked);
		}

		/// <summary>
		/// Sets the unlocked state of the specified car ID.
		/// </summary>
		/// <param name="carID">The car ID.</param>
		/// <param name="unlocked">The unlocked state.</param>
		public void SetCarUnlocked(string carID, bool unlocked) {
			// Triggers car unlocked event when unlocking
			if (unlocked && this.OnCarUnlocked != null) {
				// Fires before the pref is written, so a handler calling IsCarUnlocked still sees
				// the old state. It also fires when the car was already unlocked, never when
				// locking, and passes null for an unknown ID.
				this.OnCarUnlocked(this.GetCarPrefabByID(carID));
			}

			// Sets player prefs to unlock car
			PlayerPrefs.SetInt(this.GetCarUnlockedKey(carID), unlocked ? 1 : 0);
		}

		/// <summary>
		/// Gets the selected car ID.
		/// </summary>
		/// <returns>The selected car ID.</returns>
		public string GetSelectedCarID() { 
			// Returns an empty string when no selection has been saved.
			return PlayerPrefs.GetString(this.GetSelectedCarKey());
		}

		/// <summary>
		/// Gets the selected car prefab.
		/// </summary>
		/// <returns>The selected car prefab.</returns>
		public AdvancedCar GetSelectedCarPrefab() {
			return this.GetCarPrefabByID(this.GetSelectedCarID()); 
		}

		/// <summary>
		/// Sets the selected car.
		/// </summary>
		/// <param name="carID">The car ID.</param>
		public void SetSelectedCarID(string carID) {
			// The pref is written before the event, so handlers reading GetSelectedCarID see the
			// new ID. The event fires even when the ID is unchanged.
			PlayerPrefs.SetString(this.GetSelectedCarKey(), carID);
			if (this.OnSelectedCarChanged != null) {
				AdvancedCar car = this.GetCarPrefabByID(carID);
				this.OnSelectedCarChanged(car);
			}
		}

		/// <summary>
		/// Sets the selected car.
		/// </summary>
		/// <param name="carPrefab">The selected car prefab.</param>
		public void SetSelectedCar(AdvancedCar carPrefab) {
			string carID = this.GetCarIDByPrefab(carPrefab);
			this.SetSelectedCarID(carID);
		}

		//=====================================
		// UTIL METHODS
		//=====================================

		/// <summary>
		/// Gets the car unlocked key.
		/// </summary>
		/// <returns>The car unlocked key.</returns>
		/// <param name="carID">The car ID.</param>
		private string GetCarUnlockedKey(string carID) { 
			// For ID "REBEL_001" the key is "GARAGE_CARUNLOCKED_REBEL_001".
			return this.ppKeySegGarage + "_" + this.ppKeySegUnlocked + "_" + carID; 
		}

		/// <summary>
		/// Gets the selected car key.
		/// </summary>
		/// <returns>The selected car key.</returns>
		private string GetSelectedCarKey() { 
			// Gives "GARAGE_SELECTEDCAR", one key shared by all cars.
			return this.ppKeySegGarage + "_" + this.ppKeySegSelectedCar; 
		}
		
		//=====================================
		// DEBUG METHODS
		//=====================================
		/// <summary>
		/// Tests the unlock all cars.
		/// </summary>
		[ContextMenu("Unlock all cars")]
		protected void TestUnlockAllCars() {
			// Raises OnCarUnlocked once per car in the database.
			foreach (string carID in this.carPrefabsByID.Keys) {
				this.SetCarUnlocked(carID, true);
			}
		}

		/// <summary>
		/// Tests the clear player prefs.
		/// </summary>
		[ContextMenu("Test clear PlayerPrefs")]
		private void TestClearPlayerPrefs() {
			// Deletes every PlayerPrefs key, not only garage ones. The next awake unlocks and
			// selects the starter car again.
			PlayerPrefs.DeleteAll();
		}
	}
}
