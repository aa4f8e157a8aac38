using UnityEngine;
using ZalvaTor.Gui.Hud;
using ZalvaTor.Props.Vehicles.Cars.AdvancedCar;
using ZalvaTor.World;
using OpenCity.Gui.Hud.Parts;

namespace OpenCity.World
{
    /// <summary>
    /// Open city player.
    /// </summary>
    public class OcPlayer : Player
    {
		//=====================================
		// PUBLIC ATTRIBUTES
		//=====================================
		/// <summary>
		/// The acceleration input deadzone when using accelerometer inputs.
		/// </summary>
		public float AccelerationDeadzone = 0.1f;

		/// <summary>
		/// The acceleration input angle max from steering wheel when using accelerometer inputs.
		/// </summary>
		public float AccelerationAngleMax = 45.0f;

		/// <summary>
		/// Gets or sets the car.
		/// </summary>
		/// <value>The car.</value>
		public AdvancedCar Car {
			// The cast throws if Controllable is set to something that is not an AdvancedCar.
			get { return (AdvancedCar) this.Controllable; }
			set { this.SetControllable(value); }
		}

		//=====================================
		// OVERRIDE PLAYER
		//=====================================

		/// <summary>
		/// Updates the input.
		/// </summary>
		protected override void UpdateInput() {
			// Must come before ResetInput, which dereferences Car.
			if (this.Car == null) {
				return;
			}

			// Resets input
			this.ResetInput();

			// Player input disabled
			if (!this.enabled) {
				// Inputs were already zeroed, so a disabled player leaves the car with no throttle
				// or steering rather than its last input.
				return;
			}

			//======================
			// TOUCH INPUT
			//======================
			this.UpdateInputTouch();

			//======================
			// ACCELEROMETER INPUT
			//======================
			this.UpdateInputAccelerometer();

            //======================
            // KEYBOARD INPUT
            //======================
            this.UpdateInputKeyboard();
		}

        /// <summary>
        /// Runs last in UpdateInput, so any nonzero axis overwrites touch and tilt values from this
        /// frame, while a zero axis leaves them.
        /// </summary>
        protected void UpdateInputKeyboard() {

            // Any positive axis gives full throttle; the axis magnitude is not kept.
            if (UnityEngine.Input.GetAxis("Vertical") > 0) {
                this.ProcessInputForward();
            } else if (UnityEngine.Input.GetAxis("Vertical") < 0) {
                this.ProcessInputBackward();
            }
            
            if (UnityEngine.Input.GetAxis("Horizontal") < 0) {
                this.ProcessInputLeft();
            } else if (UnityEngine.Input.GetAxis("Horizontal") > 0) {
                this.ProcessInputRight();
            }
        }

		/// <summary>
		/// Updates the input through touche.
		/// </summary>
		protected void UpdateInputTouch() {
			// Gets the HUD part
			CarHudPart carPart = HudManager.GetHudPart<CarHudPart>();
			if (carPart == null) {
				return;
			}
			
			//=====================================
			// ACCELARATION MODE: PEDALS
			//=====================================
			if (carPart.AccelerationInput == CarHudPart.AccelerationMode.Pedals) {
				// Accelerate wins when both pedals are held.
				if (carPart.ButtonPedalAccel.IsDown) {
					this.ProcessInputForward();
				}
				else if (carPart.ButtonPedalReverse.IsDown) {
					this.ProcessInputBackward();
				}
			}
			
			//=====================================
			// STEERING MODE: BUTTONS
			//=====================================
			if (carPart.SteeringInput == CarHudPart.SteeringMode.Buttons) {
				// Left wins when both arrows are held.
				if (carPart.ButtonArrowLeft.IsDown) {
					this.ProcessInputLeft();
				}
				else if (carPart.ButtonArrowRight.IsDown) {
					this.ProcessInputRight();
				}
			}
			
			//=====================================
			// ACCELARATION MODE: SINGLE SLIDER
			//=====================================
			if (carPart.AccelerationInput == CarHudPart.AccelerationMode.SingleSlider) {
				// Overwrites any pedal value set above, using the slider value as given.
				this.Car.MotorInput = carPart.SliderAccel.Input;
			}
			
			//=====================================
			// ACCELARATION MODE: PEDALS ACCEL GYRO
			//=====================================
			if (carPart.AccelerationInput == CarHudPart.AccelerationMode.PedalsAccelerometer) {
				// Pedal accel
				if (carPart.ButtonPedalAccelGyro.IsDown) {
					this.ProcessInputForward();
				}
				else if (carPart.ButtonPedalReverseGyro.IsDown) {
					this.ProcessInputBackward();
				}
			}
			
			//=====================================
			// STEERING MODE: WHEEL
			//=====================================
			if (carPart.SteeringInput == CarHudPart.SteeringMode.Wheel) {
				// The wheel angle is used directly as steering, without clamping here.
				this.Car.SteerInput = carPart.SteeringWheel.SteeringAngle;
			}
		}
        
		/// <summary>
		/// Updates the input through accelerometer.
		/// </summary>
		protected void UpdateInputAccelerometer() {
			// Gets the HUD part
			CarHudPart carPart = HudManager.GetHudPart<CarHudPart>();
			// Tilt steering applies only in Gyro steering mode.
			if (carPart == null || carPart.SteeringInput != CarHudPart.SteeringMode.Gyro) {
				return;
			}
			
			//=====================================
			// STEERING MODE: GYRO
			//=====================================
			this.Car.SteerInput = 0;
			Vector3 acceleration = UnityEngine.Input.acceleration;
			// With the default of 45 degrees this is 0.5, so a tilt x of 0.5 gives full steering
			// and 0.25 gives half.
			float fullSteerTilt = this.AccelerationAngleMax / 90.0f;
			float val = Mathf.Clamp(acceleration.x / fullSteerTilt, -1.0f, 1.0f);
			// The deadzone is checked after scaling. With the defaults, tilt x must exceed 0.05 to
			// steer.
			if (Mathf.Abs(val) > this.AccelerationDeadzone) {
				this.Car.SteerInput = val;
			}
		}

		//=====================================
		// PUBLIC OVERRIDE
		//=====================================
		/// <summary>
		/// Resets the input.
		/// </summary>
		public override void ResetInput() {
			this.Car.BrakeInput = 0.0f;
			this.Car.MotorInput = 0.0f;
			this.Car.SteerInput = 0.0f;
		}

		//=====================================
		// PUBLIC METHODS
		//=====================================
        /// <summary>
        /// Process forwards input.
        /// </summary>
        public void ProcessInputForward() {
			// Digital inputs always give full throttle, full reverse or full lock.
			this.Car.MotorInput = 1.0f;
        }

		/// <summary>
		/// Process backwards input.
		/// </summary>
		public void ProcessInputBackward() {
			this.Car.MotorInput = -1.0f;
		}

		/// <summary>
		/// Process left input.
		/// </summary>
		public void ProcessInputLeft() {
			this.Car.SteerInput = -1.0f;
		}

		/// <summary>
		/// Process right input.
		/// </summary>
		public void ProcessInputRight() {
			this.Car.SteerInput = 1.0f;
		}
    }
}
