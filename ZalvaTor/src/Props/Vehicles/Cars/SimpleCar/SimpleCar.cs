/*
 * Arcade car. Each FixedUpdate can rebuild input from the keyboard axes, marks the car grounded
 * when its pitch is within 30 degrees, and then runs the base steering, wheel and acceleration
 * steps. Acceleration adds a velocity change along forward while the car is under MaxSpeedKmh.
 * Steering first lerps front wheel yaw, then rotates the whole rigidbody so that the line from a
 * rear midpoint aims at a target just ahead of a front midpoint. Awake creates both midpoints as
 * child transforms.
 */
using UnityEngine;
using ZalvaTor.Props.Vehicles.Cars.BaseCar.Components;
using ZalvaTor.Props.Vehicles.Cars.SimpleCar.Components;

namespace ZalvaTor.Props.Vehicles.Cars.SimpleCar
{
    public class SimpleCar : BaseCar.Car
    {
        //Input
        public bool ProcessInput = true;

        //Friction
        public float FrictionCapKmh = 40f;
        /// <summary>
        /// Evaluated at speed divided by FrictionCapKmh; the result scales how much wheel yaw turns
        /// the body.
        /// </summary>
        public AnimationCurve FrictionCurve;

        public bool IsGrounded { get; private set; }

        //Steering
        private Vector3 steerTargetPosition;
        private Transform frontMid;
        private Transform rearMid;

        //Components
        private SimpleCarAudio simpleCarAudio;
        private SimpleCarVisuals simpleCarVisuals;

        public new SimpleCarAudio CarAudio
        {
            get { return simpleCarAudio; }
        }

        public new SimpleCarVisuals CarVisuals
        {
            get { return simpleCarVisuals; }
        }

        protected override void Awake()
        {
            base.Awake();

            //Create middle transforms
            frontMid = CreateMidTransform("FrontMid", 0, 1);
            // Anchors 0 and 1 form the front pair and 2 and 3 the rear pair, so at least four
            // anchors are needed; each midpoint is a child and moves with the car.
            rearMid = CreateMidTransform("RearMid", 2, 3);
        }

        protected override void InitializeCarComponents()
        {
            // The as cast yields null when the bound component is missing or of another type.
            simpleCarAudio = base.CarAudio as SimpleCarAudio;
            simpleCarVisuals = base.CarVisuals as SimpleCarVisuals;
        }

        private Transform CreateMidTransform(string name, int wheelIndex1, int wheelIndex2)
        {
            //Create object
            GameObject mid = new GameObject(name);
            Transform midTransform = mid.transform;
            midTransform.parent = transform;

            //Get direction
            Vector3 wheelDistance = WheelAnchors[wheelIndex2].position - WheelAnchors[wheelIndex1].position;

            //Set position
            midTransform.position = WheelAnchors[wheelIndex1].position + (wheelDistance * 0.5f);

            return midTransform;
        }

        protected override void FixedUpdate()
        {
            //Handle input
            if (ProcessInput)
            {
                // Inputs are reset before reading, so releasing a key returns them to zero in the
                // same step.
                ResetInput();
                UpdateInputKeyboard();
            }

            //Update grounding
            float angle = transform.rotation.eulerAngles.x;
            // eulerAngles.x runs from 0 to 360, so 350 becomes -10, which counts as grounded,
            // while 40 does not; roll is not checked.
            if (angle > 180) { angle -= 360; }
            IsGrounded = Mathf.Abs(angle) < 30;

            // This runs last so steering and acceleration see this step's IsGrounded.
            base.FixedUpdate();
        }

        protected void UpdateInputKeyboard()
        {
            // Any axis value maps to full input, 1 or -1; the axis magnitude is discarded.
            if (UnityEngine.Input.GetAxis("Vertical") > 0)
            {
                ProcessInputForward();
            }
            else if(UnityEngine.Input.GetAxis("Vertical") < 0)
            {
                ProcessInputBackward();
            }

            if (UnityEngine.Input.GetAxis("Horizontal") < 0)
            {
                ProcessInputLeft();
            }
            else if (UnityEngine.Input.GetAxis("Horizontal") > 0)
            {
                ProcessInputRight();
            }
        }

        public void ResetInput()
        {
            BrakeInput = 0f;
            MotorInput = 0f;
            SteerInput = 0f;
        }

        public void ProcessInputForward()
        {
            MotorInput = 1;
        }

        public void ProcessInputBackward()
        {
            MotorInput = -1;
        }

        public void ProcessInputLeft()
        {
            SteerInput = -1;
        }

        public void ProcessInputRight()
        {
            SteerInput = 1;
        }

        protected override void UpdateAcceleration()
        {
            //Skip if for some reason there is no motor input
            if (Mathf.Approximately(MotorInput, 0f) || !IsGrounded)
            {
                return;
            }

            //Calculate speed
            float velocity = rigidbody.velocity.magnitude;
            // This equals multiplying by 3.6, so 20 m/s gives 72 km/h.
            float kmh = (velocity / 1000f) * 3600f;

            //Limit speed
            if (kmh < MaxSpeedKmh)
            {
                Vector3 forward = transform.forward * MotorInput;
                Vector3 force = forward * MotorForce;

                // VelocityChange ignores mass and adds MotorForce m/s per step; since the cap is
                // checked before the push, speed can end one push above MaxSpeedKmh.
                rigidbody.AddForce(force, ForceMode.VelocityChange);
            }
        }

        protected override void UpdateSteering()
        {
            //Update steering input
            base.UpdateSteering();

            //Only apply friction when grounded
            if (!IsGrounded)
            {
                return;
            }

            //Friction cap update
            float angle = WheelData[0].Rotation.y;
            // For example, a speed magnitude of 20 divided by FrictionCapKmh 40 gives 0.5 as the
            // curve input.
            float strength = FrictionCurve.Evaluate(rigidbody.velocity.magnitude/FrictionCapKmh);

            //Friction cap calculations
            Quaternion heading = Quaternion.Euler(new Vector3(0, strength*angle, 0));

            Vector3 direction = heading*transform.forward;
            // The target is one unit from frontMid along the scaled heading.
            steerTargetPosition = frontMid.position + direction;

            Vector3 directionToSteerTarget = steerTargetPosition - rearMid.position;
            Quaternion lookTarget = Quaternion.LookRotation(directionToSteerTarget);

            // LookRotation uses world up, so roll is zeroed and pitch follows the rear-to-target
            // line; this runs every grounded step, even without steering input.
            rigidbody.MoveRotation(lookTarget);
        }

        private void OnDrawGizmos()
        {
            if (frontMid == null || rearMid == null)
            {
                return;
            }

            Gizmos.color = new Color(0, 1, 0, 1);
            Gizmos.DrawSphere(frontMid.position, 0.4f);
            Gizmos.DrawSphere(rearMid.position, 0.4f);

            // A zero target means no grounded steering step has run yet.
            if (steerTargetPosition != Vector3.zero)
            {
                GizmoHelper.DrawArrow(frontMid.position, steerTargetPosition);
            }
        }
    }
}
