/*
 * Floating label that follows an optional target, turns toward the main camera, stays opaque for
 * StayTime and then fades out linearly before it destroys itself. With the defaults, alpha is 0.5
 * at 2.1 seconds and the object is removed after 2.2 seconds.
 */
using UnityEngine;

namespace OpenCity.Gameplay.GameModes.Destruction
{
    [RequireComponent(typeof(TextMesh))]
    public class ScoreText : MonoBehaviour
    {
        private float currentTime;
        public float StayTime = 2;
        public float FadeTime = 0.2f;

        public Transform Target;

        public bool Billboard = true;

        public TextMesh TextMesh;

        private void Awake()
        {
            // Places the label once on creation so it does not show one frame with the wrong
            // orientation.
            UpdateTransform();
        }

        private void FixedUpdate()
        {
            // Inside FixedUpdate, Time.deltaTime returns the fixed timestep, so the lifetime
            // advances in fixed steps.
            currentTime += Time.deltaTime;

            if (currentTime > StayTime + FadeTime)
            {
                Destroy(gameObject);
                return;
            }

            if (currentTime > StayTime)
            {
                var fadeElapsed = currentTime - StayTime;
                var fraction = fadeElapsed / FadeTime;

                var currentColor = TextMesh.color;
                currentColor.a = 1 - fraction;
                TextMesh.color = currentColor;
            }

            UpdateTransform();
        }

        private void UpdateTransform()
        {
            if (Billboard)
            {
                var cam = Camera.main;
                var dir = transform.position - cam.transform.position;

                // Facing along the camera-to-label direction points the text's forward away from
                // the camera, which keeps it readable.
                transform.rotation = Quaternion.LookRotation(dir);
            }

            if (Target)
            {
                transform.position = Target.transform.position;
            }
        }
    }
}
