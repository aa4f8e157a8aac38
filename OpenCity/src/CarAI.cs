/*
 * Base for AI drivers that steer a Car toward a Target transform. Each physics step, FixedUpdate
 * measures the target's yaw relative to the car's facing and stores it two ways: as 0 to 360
 * degrees and as a signed value from -180 to 180. It then calls the subclass's UpdateAI, which
 * usually calls DriveToTarget to turn those angles into motor and steering input on the Car
 * fetched in Awake.
 */
using ZalvaTor.Props.Vehicles.Cars.BaseCar;
using UnityEngine;

public abstract class CarAI : MonoBehaviour
{
    public Transform Target;
    public float IgnoreSteerAtDistance = .2f;

    protected float angleTowardsTarget;
    protected float acuteAngleTowardsTarget;

    public float SteeringDeadzone;

    protected Car car;

    protected virtual void Awake()
    {
        car = GetComponent<Car>();
    }

    private void FixedUpdate()
    {
        // Without a target the angles keep their last values, but UpdateAI still runs every step.
        if( Target != null )
        {
            angleTowardsTarget = GetAngle( Target );
            // Maps 0..360 to signed degrees: 30 stays 30 (target to the right), while 330 becomes
            // -30 (to the left).
            acuteAngleTowardsTarget = angleTowardsTarget > 180.0f
                       ? -(360.0f - angleTowardsTarget)
                       : angleTowardsTarget;
        }

        UpdateAI();
    }

    protected float GetAngle( Transform target )
    {
        Vector3 dir = target.position - transform.position;
        Quaternion targetRotation = Quaternion.LookRotation( dir );
        Quaternion delta = Quaternion.Inverse( transform.rotation ) * targetRotation;
        // Yaw of the target relative to the car's own rotation, from 0 to 360; 0 means straight
        // ahead.
        return delta.eulerAngles.y;
    }

    protected void DriveToTarget()
    {
        DriveToTarget( car.MaxSpeedKmh );
    }

    protected void DriveToTarget( float speedKmh )
    {
        // Inputs are cleared first, so with no target the car gets zero motor, steer and brake.
        ResetInput();
        if( Target == null )
            return;

        int sideMultiplier = angleTowardsTarget < 180 ? 1 : -1;

        // The target counts as behind when its angle is strictly between 90 and 270, e.g. 200; the
        // motor value is then negated to reverse.
        bool movingBackwards = angleTowardsTarget < 270.0f && angleTowardsTarget > 90.0f;

        // Slow down when sharp turning
        if( Mathf.Abs( acuteAngleTowardsTarget ) > car.MaxSteeringAngle )
            speedKmh *= .75f;

        float motorSpeed = speedKmh;
        // Above the requested speed the motor value becomes -1, e.g. car at 30 km/h with a 25 km/h
        // request; it is negated below when reversing.
        if( car.SpeedKmh > speedKmh )
            motorSpeed = -1;

        if( movingBackwards )
        {
            sideMultiplier *= -1;
            car.MotorInput = -motorSpeed;
        }
        else
        {
            car.MotorInput = motorSpeed;
        }

        // Steering
        float distance = Vector3.Distance( transform.position, Target.position );
        // Within IgnoreSteerAtDistance of the target the steering angle is left as it was.
        if( distance > IgnoreSteerAtDistance )
        {
            float newSteeringAngle = acuteAngleTowardsTarget;
            // Steering only changes by more than SteeringDeadzone, e.g. deadzone 2, current 10,
            // new 11 keeps 10.
            if( Mathf.Abs( newSteeringAngle - car.SteerInputAngle ) > SteeringDeadzone )
                car.SteerInputAngle = newSteeringAngle;
        }
    }

    private void ResetInput()
    {
        car.MotorInput = 0;
        car.SteerInput = 0;
        car.BrakeInput = 0;
    }

    protected abstract void UpdateAI();
}
