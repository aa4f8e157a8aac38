/*
 * A garage panel for one car. SetCarID looks up the car prefab, shows its name and stat bars from
 * its CarStats component, and sets which of the select, selected and locked buttons is visible.
 * Awake subscribes to the garage manager's selection-change and unlock events so the buttons stay
 * current. The select button makes this car the selected one.
 */
using UnityEngine;
using ZalvaTor.Core.Managers;
using ZalvaTor.Gui.Components;
using OpenCity.Management;
using ZalvaTor.Props.Vehicles.Cars.AdvancedCar;
using ZalvaTor.Props.Vehicles.Cars.AdvancedCar.Stats;

namespace OpenCity.Gui.Menus.Garage.Components 
{
	public class CarStatsDisplay : MonoBehaviour 
	{
		public TextMesh TextCarName;
		public SegmentedBar BarHandling;
		public SegmentedBar BarSpeed;
		public SegmentedBar BarAttack;
		public SegmentedBar BarArmor;

		public Button ButtonSelect;
		public Button ButtonSelected;
		public Button ButtonLocked;

		/// <summary>
		/// Stays null until SetCarID runs; the buttons compare against it by ID.
		/// </summary>
		private string targetCarID;
		private AdvancedCar targetCar;

		private void Awake()
		{
			ButtonSelect.OnClicked += OnSelectClicked;
		
			GarageManager gm = GarageManager.Instance;
			gm.OnSelectedCarChanged += OnSelectedCarChanged;
			gm.OnCarUnlocked += OnCarUnlocked;
		}

		void OnSelectedCarChanged (AdvancedCar newCar)
		{
			UpdateButtons();
		}

		void OnCarUnlocked (AdvancedCar car)
		{
			UpdateButtons();
		}

		void OnSelectClicked (GuiComponent sender)
		{
			GarageManager gm = GarageManager.Instance;
			gm.SetSelectedCarID(targetCarID);
			UpdateButtons();
		}

		public void SetCarID(string carID)
		{
			GarageManager gm = GarageManager.Instance;

			targetCarID = carID;
			targetCar = gm.GetCarPrefabByID(carID);

			TextCarName.text = targetCar.name;
			CarStats stats = targetCar.GetComponent<CarStats>();
			// Without CarStats, the bars keep whatever segment counts they already had.
			if (stats == null) {
				Debug.LogWarning("CarStats not set for car \"" + targetCar.name + "\".");
			}
			else {
				ConfigureStatTexts(targetCar.name, stats);
			}

			UpdateButtons();
		}

		private void ConfigureStatTexts(string carName, CarStats carStats)
		{
			BarHandling.Segments = carStats.Handling;
			BarSpeed.Segments = carStats.Speed;
			BarAttack.Segments = carStats.Attack;
			BarArmor.Segments = carStats.Armor;
		}

		private void UpdateButtons()
		{
			GarageManager gm = GarageManager.Instance;
			bool isSelected = (gm.GetSelectedCarID () == targetCarID);
			bool isUnlocked = gm.IsCarUnlocked(targetCarID);

			// Unlocked and not selected shows Select; selected shows Selected; locked shows
			// Locked. A locked car that is also selected shows both Selected and Locked.
			ButtonSelect.gameObject.SetActive (isUnlocked && ! isSelected);
			ButtonSelected.gameObject.SetActive (isSelected);
			ButtonLocked.gameObject.SetActive (!isUnlocked);
		}
	}
}
