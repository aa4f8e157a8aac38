/*
 * A car HUD that shows one steering control set and one acceleration control set at a time, chosen
 * by a controller setup saved in PlayerPrefs. Each frame it also prints the current car's speed
 * and gear. Setting Setup maps it to a steering and acceleration pair, toggles the matching root
 * objects and saves the enum name. Awake loads the setup and wires two debug buttons that cycle
 * modes without saving, plus a camera toggle.
 */
using UnityEngine;
using ZalvaTor.Core.Managers;
using ZalvaTor.Gui.Components;
using ZalvaTor.Gui.Hud.Parts;
using ZalvaTor.Props.Vehicles.Cars.AdvancedCar;
using OpenCity.Gui.Hud.Components;
using OpenCity.Management;
using OpenCity.Management.CarManagement;
using OpenCity.Management.Camera;

namespace OpenCity.Gui.Hud.Parts 
{
	public class CarHudPart : HudPart 
	{
		/// <summary>
		/// The PlayerPrefs key holding the setup as its enum name.
		/// </summary>
		private const string controlSetupKey = "HudControlSetup";

		// Debug stuff
		public Button DebugButtonSwitchSteering;
		public Button DebugButtonSwitchAccel;

		// Steering buttons
		public Button ButtonArrowLeft;
		public Button ButtonArrowRight;
		public Button ButtonToggleCamera;

		// Accel buttons
		public Button ButtonPedalAccel;
		public Button ButtonPedalReverse;

		// Accel pedals using gyro
		public Button ButtonPedalAccelGyro;
		public Button ButtonPedalReverseGyro;

		public AccelerationSlider SliderAccel;
		public SteeringWheel SteeringWheel;

		public Transform AccelPedalsRoot, AccelPedalsGyroRoot, AccelSliderRoot; 
		public Transform SteeringButtonsRoot, SteeringWheelRoot; 

		public TextMesh TextSpeedKmh;
		public TextMesh TextSpeedMph;
		public TextMesh TextGear;

		/// <summary>
		/// This starting value is replaced in Awake, when LoadSetup assigns Setup.
		/// </summary>
		private AccelerationMode accelerationInput = AccelerationMode.PedalsAccelerometer;
		private SteeringMode steeringInput;
		private ControllerSetup setup;

		public enum AccelerationMode
		{
			Pedals,
			PedalsAccelerometer,
			SingleSlider,
		}

		public enum SteeringMode
		{
			Wheel,
			Buttons,
			Gyro
		}

		public enum ControllerSetup
		{
			WheelSlider,
			ArrowPedals,
			GyroPedals,
		}

		/// <summary>
		/// Setting a mode directly changes only the visible controls; the saved Setup is left as it
		/// was.
		/// </summary>
		public SteeringMode SteeringInput
		{
			get { return steeringInput; }
			set 
			{
				steeringInput = value;
				UpdateControls();
			}
		}
		
		public AccelerationMode AccelerationInput
		{
			get { return accelerationInput; }
			set 
			{ 
				accelerationInput = value; 
				UpdateControls();
			}
		}

		public ControllerSetup Setup
		{
			get { return setup; }
			set {
				setup = value;

				UpdateSetup();
				// The modes must be derived before saving; only the setup value itself is written.
				SaveSetup();
			}
		}

		private void Awake()
		{
			DebugButtonSwitchSteering.OnClicked += OnSwitchSteeringClicked;
			DebugButtonSwitchAccel.OnClicked += OnSwitchAccelClicked;
			ButtonToggleCamera.OnClicked += OnToggleCameraClicked;
			LoadSetup ();
			UpdateControls();
		}

		private void OnToggleCameraClicked(GuiComponent sender)
		{
			CarManager cm = CarManager.Instance;
			if (cm == null)
				return;

			CameraType ct = cm.CarCameraType;
			// First person switches to the default camera, and any other camera type switches to
			// first person.
			cm.CarCameraType = (ct == CameraType.FirstPerson ? CameraType.Default : CameraType.FirstPerson);
		}

		private void Update()
		{
			UpdateSpeedIndicators();
		}

		#region Controls

		[ContextMenu("Update controls")]
		public void UpdateControls()
		{
			// Gyro steering enables neither root, so no on-screen steering control is shown.
			SteeringButtonsRoot.gameObject.SetActive (SteeringInput == SteeringMode.Buttons);
			SteeringWheelRoot.gameObject.SetActive (SteeringInput == SteeringMode.Wheel);
			
			AccelPedalsRoot.gameObject.SetActive (AccelerationInput == AccelerationMode.Pedals);
			AccelSliderRoot.gameObject.SetActive (AccelerationInput == AccelerationMode.SingleSlider);
			AccelPedalsGyroRoot.gameObject.SetActive (AccelerationInput == AccelerationMode.PedalsAccelerometer);
		}

		private void OnSwitchSteeringClicked(GuiComponent sender)
		{
			// Writes the field directly, so Setup is not changed or saved; Gyro and Buttons both
			// switch to Wheel.
			steeringInput = steeringInput == SteeringMode.Wheel ? SteeringMode.Buttons : SteeringMode.Wheel;
			UpdateControls();
		}

		private void OnSwitchAccelClicked(GuiComponent sender)
		{
			// SingleSlider switches to PedalsAccelerometer, and every other mode, including
			// Pedals, switches to SingleSlider.
			accelerationInput = accelerationInput == AccelerationMode.SingleSlider ? AccelerationMode.PedalsAccelerometer
				: AccelerationMode.SingleSlider;
			UpdateControls ();
		}

		private void UpdateSetup()
		{
			switch (setup) 
			{
			case ControllerSetup.ArrowPedals:
				steeringInput = SteeringMode.Buttons;
				accelerationInput = AccelerationMode.Pedals;
				break;
			case ControllerSetup.WheelSlider:
				steeringInput = SteeringMode.Wheel;
				accelerationInput = AccelerationMode.SingleSlider;
				break;
			case ControllerSetup.GyroPedals:
				steeringInput = SteeringMode.Gyro;
				accelerationInput = AccelerationMode.PedalsAccelerometer;
				break;
			}

			UpdateControls();
		}

		public void SaveSetup()
		{
			// Stored as the name, e.g. "WheelSlider", not as its numeric value.
			PlayerPrefs.SetString (controlSetupKey, setup.ToString ());
		}

		public void LoadSetup()
		{
			if (PlayerPrefs.HasKey (controlSetupKey) == false) 
			{
				// Assigning Setup here also saves it, so the key exists from then on.
				Setup = ControllerSetup.ArrowPedals; // Default setting
				return;
			}

			string loadedSetup = PlayerPrefs.GetString (controlSetupKey);
			ControllerSetup setupEnum = ControllerSetup.ArrowPedals;
			try 
			{
				// Enum.Parse throws for a name that is not a member, and the catch keeps
				// ArrowPedals.
				setupEnum = (ControllerSetup) System.Enum.Parse(typeof(ControllerSetup), loadedSetup);
			}
			catch { Debug.LogWarning("Unable to load controller setup. Using default setup."); }

			// The setter saves again, so an unreadable stored value is overwritten with the
			// default.
			Setup = setupEnum;
		}
		
		#endregion

		private void UpdateSpeedIndicators()
		{
			CarManager cm = CarManager.Instance;
			if (cm == null || cm.Car == null)
				return;

			AdvancedCar car = cm.Car;
			// The absolute value shows reverse motion as positive, e.g. -12.6 km/h displays as "13
			// km/h".
			TextSpeedKmh.text = Mathf.RoundToInt(Mathf.Abs(car.SpeedKmh)) + " km/h";
			TextSpeedMph.text = Mathf.RoundToInt(Mathf.Abs(car.SpeedMph)) + " mph";
			// Adds 1 to the gear index so index 0 displays as "1"; the reverse gear displays as
			// "R".
			TextGear.text = car.Gear == car.ReverseGear ? "R" : (car.GearIndex + 1).ToString();
		}
	}
}
