/*
 * Abstract base for rigidbody cars. Awake builds one WheelData per wheel anchor, fetches the
 * damage, visuals and audio components from the same object, binds each to the car, and then lets
 * the subclass cache them. Each FixedUpdate lerps the first two wheels' yaw toward the steering
 * input, writes spin and yaw to the wheel transforms, and then runs the subclass acceleration. The
 * input properties clamp whatever callers assign, and the speed helpers turn rigidbody velocity
 * into a signed ground speed.
 */
using System.Collections.Generic;
using UnityEngine;
using ZalvaTor.Gameplay;
using ZalvaTor.Props.Vehicles.Cars.BaseCar.Components;

namespace ZalvaTor.Props.Vehicles.Cars.BaseCar
{
    [RequireComponent(typeof(Rigidbody))]
    public abstract class Car : Controllable
    {
        public string ID;
        public Transform COM;
        public List<Transform> WheelAnchors;

        private List<WheelData> wheelData = new List<WheelData>();

        public List<WheelData> WheelData
        {
            get { return wheelData; }

            protected set { wheelData = value; }
        }

        public float SpeedMs { get; protected set; }
        public float SpeedKmh { get; protected set; }
        public float SpeedMph { get; protected set; }

        public float MotorForce = 6;
        public float BrakeForce = 10;
        public float BrakeTorque = 1000f;
        public float MaxSpeedKmh = 100f;

        public float MaxSteeringAngle = 45; //Max angles, left and right of wheel direction
        public float SteeringSpeed = 15; //How fast the wheel turns towards the dir

        private float motorInput;
        private float steerInput;
        private float brakeInput;

        public float MotorInput
        {
            get { return motorInput; }

            // Every write is clamped, so a value of 1.5 is stored as 1 and -3 as -1.
            set { motorInput = Mathf.Clamp(value, -1, 1); }
        }

        public float SteerInput
        {
            get { return steerInput; }

            set { steerInput = Mathf.Clamp(value, -1, 1); }
        }

        public float SteerInputAngle
        {
            get { return SteerInput*MaxSteeringAngle; }

            // The setter goes through SteerInput's clamp: with MaxSteeringAngle 45, assigning 90
            // gives 2, which is stored as 1 and reads back as 45.
            set { SteerInput = value/MaxSteeringAngle; }
        }

        public float BrakeInput
        {
            get { return brakeInput; }

            set { brakeInput = Mathf.Clamp(value, 0, 1); }
        }

        public CarVisuals CarVisuals { get; private set; }
        public CarAudio CarAudio { get; private set; }
        public CarDamage CarDamage { get; private set; }

        protected override void Awake()
        {
            base.Awake();

            WheelData = new List<WheelData>();

            //Create wheelData
            for (int i = 0; i < WheelAnchors.Count; i++)
            {
                WheelData newWheelData = new WheelData()
                {
                    ModelAnchor = WheelAnchors[i],
                    ModelAnchorStartingPos = WheelAnchors[i].transform.localPosition
                };
                // Entries keep WheelAnchors order, so index i in WheelData and in WheelAnchors
                // names the same wheel; SimpleCarVisuals relies on this.
                WheelData.Add(newWheelData);
            }

            //Initialize car components
            CarDamage = GetCarComponent<CarDamage>();
            CarVisuals = GetCarComponent<CarVisuals>();
            CarAudio = GetCarComponent<CarAudio>();

            // This runs only after all three components are bound, so overrides can cast them; any
            // component that is absent is null at this point.
            InitializeCarComponents();
        }

        protected abstract void InitializeCarComponents();

        protected virtual void Start()
        {
            // COM must be assigned, and its local position is used as the rigidbody's local center
            // of mass as it stands.
            rigidbody.centerOfMass = COM.transform.localPosition;
        }

        protected T GetCarComponent<T>() where T : CarComponent
        {
            T component = GetComponent<T>();

            if (component != null)
            {
                // A missing component returns null unbound. SetCar runs the component's OnCarSet,
                // so its setup happens during this car's Awake.
                component.SetCar(this);
            }

            return component;
        }

        private void SteerWheel(WheelData wheelData)
        {
            //Get angle
            float angle = Mathf.Clamp(SteerInput * MaxSteeringAngle, -MaxSteeringAngle, MaxSteeringAngle);

            //Lerp current angle
            float current = wheelData.Rotation.y;
            // With a step of 0.02 s and SteeringSpeed 15, t is 0.3, so going from 0 toward 45
            // gives 13.5 on the first step.
            float newAngle = Mathf.Lerp(current, angle, Time.deltaTime * SteeringSpeed);

            //Set angle value
            wheelData.Rotation.y = newAngle;
        }

        /// <summary>
        /// Order is steering, then wheel transforms, then acceleration; SimpleCar sets input and
        /// grounding before calling this.
        /// </summary>
        protected virtual void FixedUpdate()
        {
            UpdateSteering();
            UpdateWheelRotation();
            UpdateAcceleration();
        }

        protected abstract void UpdateAcceleration();

        protected virtual void UpdateSteering()
        {
            // Only entries 0 and 1 are steered, so at least two anchors are needed, and those two
            // act as the steering wheels.
            SteerWheel(wheelData[0]);
            SteerWheel(wheelData[1]);
        }

        private void UpdateWheelRotation()
        {
            for (int i = 0; i < WheelData.Count; i++)
            {
                // WheelData is a class, so changes to data.Rotation persist in the list.
                WheelData data = WheelData[i];

                //Modulo
                data.Rotation.x = data.Rotation.x%360;

                //Just to be sure (there are no colliders at the front)
                if (data.Collider != null)
                {
                    // The collider gets yaw only, so it turns with steering but does not spin.
                    data.Collider.transform.localRotation = Quaternion.Euler(0f, data.Rotation.y, 0f);
                }

                // The model gets spin on x and steering on y.
                data.ModelAnchor.transform.localRotation = Quaternion.Euler(data.Rotation.x, data.Rotation.y, 0f);
            }
        }

        protected void UpdateSpeedCalculations()
        {
            SpeedMs = CalculateSpeedMs();
            // 1 m/s is 3.6 km/h and about 2.237 mph, so 10 m/s gives 36 km/h and 22.37 mph.
            SpeedKmh = SpeedMs*3.6f;
            SpeedMph = SpeedMs*2.237f;
        }

        protected float CalculateSpeedMs()
        {
            // In local space the y of this cross product equals the forward velocity component, so
            // it is positive when moving forward and negative when moving backward; only its sign
            // is used.
            var localVelocity = Vector3.Cross(rigidbody.velocity, transform.right);
            var localVelocity2 = Quaternion.Inverse(transform.rotation)*localVelocity;

            Vector2 vel = new Vector2(Vector3.Dot(rigidbody.velocity, transform.forward),
                                      Vector3.Dot(rigidbody.velocity, transform.right));

            // Vertical velocity is ignored: 3 m/s forward and 4 m/s sideways give 5, or -5 when
            // the forward part is negative.
            return Mathf.Sign(localVelocity2.y)*vel.magnitude;
        }

        protected float CalculateSpeedMph()
        {
            return CalculateSpeedMs()*2.237f;
        }

        protected float CalculateSpeedKmh()
        {
            return CalculateSpeedMs()*3.6f;
        }
    }
}
