/*
 * A car that adds a gearbox, wheel slip detection and force-based acceleration to the base car.
 * Each physics step first refreshes speed, then checks slip, then picks a gear and updates
 * `GearProgressNormalized` and `GearAccelMod`. The base step runs last, and `UpdateAcceleration`
 * uses the gear values to scale motor force. Every gear change starts a `GearSwitchTime` pause
 * that blocks motor force and freezes the gear choice. A damaged car that reports broken gets no
 * acceleration or steering.
 */
using System.Collections.Generic;
using ZalvaTor.Props.Vehicles.Cars.AdvancedCar.Components;
using ZalvaTor.Props.Vehicles.Cars.AdvancedCar.Stats;
using UnityEngine;

namespace ZalvaTor.Props.Vehicles.Cars.AdvancedCar {
	public class AdvancedCar : BaseCar.Car {

		public int GearIndex { get; protected set; }
		public float GearProgressNormalized { get; protected set; }

		public List<WheelCollider> WheelColliders;
		public List<Gear> Gears;
		
		public Gear Gear { get; private set; }
				
		public float GearSwitchUpperLimit = 0.9f;
		public float GearSwitchTime = 0.15f;
		
		public Gear ReverseGear;
		
		public bool SwitchingGears { get; private set; }
		private float currentGearSwitchTime = 0f;
		public float GearAccelMod { get; private set; }

		public bool ShowDebugInfo = false;

		public bool AnimateSlip = true;
		public bool IsSlipping { get; private set; }

		private AdvancedCarDamage advancedCarDamage = null;
		private AdvancedCarVisuals advancedCarVisuals = null;

		public AdvancedCarDamage CarDamage {
			get { return advancedCarDamage; }
		}

		public AdvancedCarVisuals CarVisuals {
			get { return advancedCarVisuals; }
		}
		
		public CarStats CarStats { get; private set; }
		
		protected override void Awake() {
			base.Awake();

			// Pairs colliders, anchors and `WheelData` by index and moves each collider onto its
			// anchor. This needs at least as many anchors and wheel entries as colliders.
			for(int i = 0; i < WheelColliders.Count; i++) {
				WheelColliders[i].transform.position = WheelAnchors[i].position;
				WheelData wheel = WheelData[i];
				wheel.Collider = WheelColliders[i];
			}

			// With no gears configured, a single gear with acceleration 1 and the car's top speed
			// is added, so `Gear` is never unset.
			if(Gears.Count == 0) {
				Gears.Add(new Gear { Acceleration = 1f, MaxSpeed = MaxSpeedKmh });
			}
			this.Gear = Gears[0];
		}

		protected override void InitializeCarComponents() {
			advancedCarDamage = base.CarDamage as AdvancedCarDamage;
			advancedCarVisuals = base.CarVisuals as AdvancedCarVisuals;
			CarStats = GetCarComponent<CarStats>();
		}

		protected override void FixedUpdate() {
			UpdateSpeedCalculations();
			UpdateIsSlipping();
			UpdateGears();
			base.FixedUpdate();
		}
		
		void UpdateIsSlipping() {
			if(!AnimateSlip) {
				return;
			}

			IsSlipping = false;

			for(int i = 0; i < WheelData.Count; i ++) {
				WheelData wheel = WheelData[i];
				
				WheelHit hit;
				if(wheel.Collider.GetGroundHit(out hit)) {
					WheelFrictionCurve curve = wheel.Collider.sidewaysFriction;
					
					// Slip is half the span between the friction curve's extremum and asymptote
					// slip. For example, extremum 1 and asymptote 2 give a threshold of 0.5. One
					// slipping wheel is enough.
					if(Mathf.Abs(hit.sidewaysSlip) > (curve.asymptoteSlip - curve.extremumSlip) / 2f) {
						IsSlipping = true;
						break;
					}
				}
			}
		}

		protected override void UpdateAcceleration() {
			if(CarDamage && CarDamage.IsCarBroken) {
				return;
			}

			// No force is applied unless at least one wheel touches the ground.
			bool isGrounded = false;
			for(int i = 0; i < WheelData.Count; i++) {
				if(WheelData[i].Collider.isGrounded) {
					isGrounded = true;
					break;
				}
			}

			if(!isGrounded) {
				return;
			}
			
			// The brake works against the direction of travel, forward or backward.
			if(BrakeInput != 0 && Mathf.Abs(SpeedKmh) > 0.1f) {
				float force = BrakeInput * BrakeForce * Mathf.Sign(SpeedKmh);
				Vector3 vec = -transform.forward * force;
				rigidbody.AddForce(vec, ForceMode.Acceleration);
			}
			else if(MotorInput != 0 && !SwitchingGears) {
				float force;
				// This is the gap between the allowed speed and the current speed. The allowed
				// speed is the lower of the gear's and the car's maximum, scaled by input. For
				// example, gear max 60, car max 120, input 0.5 and speed 20 give a gap of |30 −
				// 20| = 10.
				float dif = Mathf.Abs(Mathf.Min(Mathf.Abs(Gear.MaxSpeed), MaxSpeedKmh) * Mathf.Abs(MotorInput) - Mathf.Abs(SpeedKmh));
				
				// Motor force is clamped to the gap, so acceleration fades as speed nears the cap.
				// In the example above, the force is limited to ±10.
				force = Mathf.Clamp(MotorForce * GearAccelMod * MotorInput, -dif, dif);
				
				Vector3 vec = transform.forward * force;
				rigidbody.AddForce(vec, ForceMode.Acceleration);
			}
		}

		protected override void UpdateSteering() {
			if(CarDamage && CarDamage.IsCarBroken) {
				return;
			}
			base.UpdateSteering();
		}

		private void UpdateGears() {			
			// The timer is advanced before anything else, so a switch ends after at least
			// `GearSwitchTime` seconds of physics steps.
			if(SwitchingGears) {
				if((currentGearSwitchTime += Time.deltaTime) >= GearSwitchTime) {
					SwitchingGears = false;
					currentGearSwitchTime = 0;
				}
			}
			
			bool reverse = SpeedKmh < 0;
			
			// Negative speed selects the reverse gear and resets the index to 0. Leaving reverse
			// goes back to the first gear.
			if(reverse && Gear != ReverseGear) {
				GearIndex = 0;
				SwitchGears(ReverseGear);
			}
			else if(!reverse && Gear == ReverseGear) {
				SwitchGears(0);
			}
			
			// During a switch, no further shifts happen and gear progress and acceleration keep
			// their previous values.
			if(SwitchingGears) {
				return;
			}
			
			if(SpeedKmh < Gear.MinSpeed && GearIndex != 0) {
				SwitchGears(GearIndex - 1);
			}
			else if(GearIndex < Gears.Count - 1) {
				Gear nextGear = Gears[GearIndex + 1];
				// Upshifts need speed above 90% of the current gear's maximum and at least 5%
				// above the next gear's minimum. For example, a max of 60 and a next minimum of 50
				// need a speed above 54 and at least 52.5.
				if(SpeedKmh > Gear.MaxSpeed * GearSwitchUpperLimit && SpeedKmh >= nextGear.MinSpeed * 1.05f) {
					SwitchGears(GearIndex + 1);
				}
			}
			
			UpdateGearProgress();
			
			UpdateGearAccelMod();
		}
		
		private void UpdateGearProgress() {
			// The 0..1 position of speed between the gear's minimum and maximum. For example, with
			// a minimum of 20 and a maximum of 60, a speed of 40 gives 0.5. Speeds outside that
			// range go below 0 or above 1.
			GearProgressNormalized = (SpeedKmh - Gear.MinSpeed)/(Gear.MaxSpeed - Gear.MinSpeed);
		}
		
		private void UpdateGearAccelMod() {
			float max = Gear.Acceleration;
			// Equals the gear's `Acceleration` at progress 0 and falls quadratically to 1 at
			// progress 1. For example, with acceleration 2, progress 0.5 gives 1 + 1 × 0.25 =
			// 1.25. The result is clamped to the range 0 to `Acceleration`.
			GearAccelMod = Mathf.Clamp(1 + (max - 1) * Mathf.Pow(GearProgressNormalized - 1, 2), 0, max);
		}
		
		private void SwitchGears(int gearIndex) {
			GearIndex = gearIndex;
			SwitchGears(Gears[gearIndex]);
		}
		
		private void SwitchGears(Gear gear) {
			SwitchingGears = true;
			currentGearSwitchTime = 0f;
			this.Gear = gear;
		}
		
		/// <summary>
		/// A null or empty list is ignored. Otherwise the car restarts in the first gear with its
		/// modifiers recomputed at once, without starting a switch delay.
		/// </summary>
		public void SetGears(List<Gear> gears) {
			if(gears == null || gears.Count == 0) {
				return;
			}
			
			Gears = gears;
			this.Gear = gears[0];
			GearIndex = 0;
			
			UpdateGearProgress();
			UpdateGearAccelMod();
		}
	}
}
