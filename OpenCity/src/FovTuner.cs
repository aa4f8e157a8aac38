/*
 * Widens the camera field of view as the target rigidbody speeds up. Speed is the velocity length
 * without its component along the target's up axis, converted to km/h. Above kmhLowerLimit, each
 * km/h adds fovPerKmh degrees; the FOV eases toward that goal and is clamped to the min/max range.
 */
using UnityEngine;

public class FovTuner : MonoBehaviour
{
    public Transform target;

    public float minimumFov = 60.0f;
    public float maximumFov = 80.0f;

    public float kmhLowerLimit = 75.0f;
    public float fovPerKmh = 0.3f;

    public float lerpSpeed = 0.5f;

    private void Update()
    {
        if( !target )
            return;

        float speedKmh = GetSpeedKmh();

        float kmhAboveLowerLimit = speedKmh - kmhLowerLimit;
        // With defaults, 125 km/h gives a goal of 60 + 50 × 0.3 = 75 degrees; below 75 km/h the
        // goal drops under 60 and the clamp holds 60.
        float newFov = Mathf.Lerp( camera.fieldOfView, minimumFov + (kmhAboveLowerLimit * fovPerKmh), Time.deltaTime * lerpSpeed );

        camera.fieldOfView = Mathf.Clamp( newFov, minimumFov, maximumFov );
    }

    private float GetSpeedMs()
    {
        return new Vector2( Vector3.Dot( target.rigidbody.velocity, target.transform.forward ),
                                     Vector3.Dot( target.rigidbody.velocity, target.transform.right) ).magnitude;
    }

    public float GetSpeedMph()
    {
        // 2.237 and 3.6 convert metres per second to mph and km/h.
        return GetSpeedMs() * 2.237f;
    }

    public float GetSpeedKmh()
    {
        return GetSpeedMs() * 3.6f;
    }
}
