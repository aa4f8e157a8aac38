/*
 * Plays EngineClip on a loop once bound to a car, and each physics step maps the car's speed onto
 * EnginePitchRange.
 */
using ZalvaTor.Props.Vehicles.Cars.BaseCar.Components;
using UnityEngine;

namespace ZalvaTor.Props.Vehicles.Cars.SimpleCar.Components
{
    [RequireComponent(typeof(AudioSource))]
    public class SimpleCarAudio : CarAudio
    {
        public AudioClip EngineClip;
        public Vector2 EnginePitchRange = new Vector2(0.8f, 1.2f);

        protected override void OnCarSet()
        {
            audio.clip = EngineClip;
            audio.loop = true;            
            audio.Play();
        }

        private void FixedUpdate()
        {
            float velocity = Car.rigidbody.velocity.magnitude * 3.6f;
            // At 25 m/s, which is 90 km/h, with MaxSpeedKmh 100, t is 0.9 and pitch is 1.16; Lerp
            // clamps t, so faster speeds stay at 1.2.
            float t = velocity/Car.MaxSpeedKmh;
            float pitch = Mathf.Lerp(EnginePitchRange.x, EnginePitchRange.y, t);

            audio.pitch = pitch;
        }
    }
}
