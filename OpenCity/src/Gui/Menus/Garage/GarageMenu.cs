/*
 * Shows every garage database car as a row of display models with a stats panel above each, and
 * moves the main camera into and along that row. Awake builds the slots, cars and panels once,
 * hidden. OnStacked either snaps the camera to CamTransform or lets FixedUpdate glide it there;
 * only after it arrives are the panels shown and kept aligned. Update turns drag input into a
 * target camera position, which FixedUpdate applies after the entry animation.
 */
using ZalvaTor.Core.Managers;
using ZalvaTor.Gameplay.Achievement;
using ZalvaTor.Gui.Components;
using ZalvaTor.Gui.Menu;
using ZalvaTor.Props.Vehicles.Cars.AdvancedCar;
using ZalvaTor.Props.Vehicles.Cars.BaseCar;
using OpenCity.Gui.Menus.Garage.Components;
using OpenCity.Input;
using OpenCity.Management;
using UnityEngine;
using Object = UnityEngine.Object;

namespace OpenCity.Gui.Menus.Garage
{
    public class GarageMenu : Menu
    {
        public bool UseEnterAnimation = true;
        public Transform CamTransform;
        public float CameraEnterSpeed;
        public Button ButtonBack;
        public CarStatsDisplay CarStatsDisplayPrefab;
        public Transform CarTransformsRoot;
        public float CarSpacing;
        public float CarStatViewportY = 0.8f;
        public float InputSensitivity = 30f;
        /// <summary>
        /// Margin in viewport widths: panning stops once the first car is this far from the left
        /// edge, or the last car this far from the right edge.
        /// </summary>
        public float ViewportPanLimit = 0.3f;

        private Transform carsRoot;
        private Transform carStatsDisplaysRoot;
        private Vector3 startPos;
        private Quaternion startRot;
        /// <summary>
        /// Camera distance to CamTransform when the menu was stacked; FixedUpdate divides by it to
        /// turn the remaining distance into rotation progress.
        /// </summary>
        private float totalDist;
        private bool enterAnimationDone;

        private InputResolver inputResolver = new InputResolver();
        /// <summary>
        /// Scroll target set by Update each frame and written to the camera by FixedUpdate only
        /// after the entry animation has finished.
        /// </summary>
        private Vector3 inputCameraPosition;

        private void Awake()
        {
            // set up display hierarchy
            var statsDisplaysGo = new GameObject("StatsDisplays");
            carStatsDisplaysRoot = statsDisplaysGo.transform;
            carStatsDisplaysRoot.parent = transform;

            var carsGo = new GameObject("Cars");
            carsRoot = carsGo.transform;
            carsRoot.parent = transform;

            // button callbacks
            ButtonBack.OnClicked += OnBackClicked;

            SpawnCars();
        }

        private void Update()
        {
            // do input scroll stuff
            inputResolver.Update();
            var camera = Camera.main;
            var cameraMove = inputResolver.ViewportMovement;

            // scroll
            var desiredPos = camera.transform.position;
            desiredPos.z -= cameraMove.x * InputSensitivity;

            // clamp
            var firstCar = CarTransformsRoot.GetChild(0);
            // GetChild(0) and the last child need at least one slot under CarTransformsRoot;
            // SpawnCars creates one slot per database car.
            var lastCar = CarTransformsRoot.GetChild(CarTransformsRoot.childCount - 1);
            var firstCarViewport = camera.WorldToViewportPoint(firstCar.position);
            // With a limit of 0.3, positive drag is ignored once the first car sits at viewport x
            // 0.3 or more, and negative drag once the last car sits at 0.7 or less; an early
            // return keeps the previous inputCameraPosition.
            var lastCarViewport = camera.WorldToViewportPoint(lastCar.position);

            // clamp to bounds
            if (firstCarViewport.x >= ViewportPanLimit && cameraMove.x > 0)
                return;

            if (lastCarViewport.x <= 1f - ViewportPanLimit && cameraMove.x < 0)
                return;

            inputCameraPosition = desiredPos;
        }

        public override void OnStacked()
        {
            var cam = Camera.main;

            startPos = cam.transform.position;
            startRot = cam.transform.rotation;

            totalDist = Vector3.Distance(startPos, CamTransform.position);

            // stop animations if any are playing
            var anim = cam.animation;
            // Stops any clip on the main camera, such as the one OcMainMenu plays, so it cannot
            // overwrite the pose this menu sets.
            anim.Stop();

            carsRoot.gameObject.SetActive(true);

            // only move if we want to
            if (!UseEnterAnimation)
            {
                // put camera directly to the target
                cam.transform.position = CamTransform.position;
                cam.transform.rotation = CamTransform.rotation;
                // Seeding the scroll target with the end pose stops FixedUpdate from pulling the
                // camera back to an earlier scroll position.
                inputCameraPosition = CamTransform.position;
                enterAnimationDone = true;
                OnEnterAnimationDone();
            }
            else
            {
                enterAnimationDone = false;
            }
        }

        public override void OnUnstacked()
        {
            carStatsDisplaysRoot.gameObject.SetActive(false);
            carsRoot.gameObject.SetActive(false);
        }

        private void OnBackClicked(GuiComponent sender)
        {
            MenuManager.Instance.DeactivateMenu();
        }

        private void FixedUpdate()
        {
            var cam = Camera.main;

            // don't do anim, update the displays 
            if (enterAnimationDone)
            {
                UpdateDisplayPositions();
                // inputCameraPosition follows the camera in Update, and is set to the target
                // when the camera is put there directly on enter.
                cam.transform.position = inputCameraPosition;
                return;
            }

            // move the camera position
            var lerped = Vector3.Lerp(cam.transform.position, CamTransform.position, Time.deltaTime*CameraEnterSpeed);
            // Each fixed step covers Time.deltaTime*CameraEnterSpeed of the remaining gap, so the
            // approach slows near the target and never lands exactly; the 0.999 check below ends
            // it.
            cam.transform.position = lerped;

            // slerp the rotation based on how long the camera has been moving
            // Quaternion.Lerp(x, y, 0) == x
            // Quaternion.Lerp(x, y, 1) == y
            var currentDist = Vector3.Distance(cam.transform.position, CamTransform.position);
            // Rotation follows the share of the starting gap already covered: with totalDist 10
            // and 2.5 left, lerpFactor is 0.75, three quarters of the way from startRot.
            var lerpFactor = 1 - (currentDist/totalDist);
            var lerpedRot = Quaternion.Lerp(startRot, CamTransform.rotation, lerpFactor);
            cam.transform.rotation = lerpedRot;

            if (lerpFactor >= 0.999f)
            {
                enterAnimationDone = true;
                OnEnterAnimationDone();
            }
        }

        private void OnEnterAnimationDone()
        {
            UpdateDisplayPositions();
            carStatsDisplaysRoot.gameObject.SetActive(true);
        }

        private void OnDrawGizmos()
        {
            // draw green spheres at all the child positions
            Gizmos.color = Color.green;
            foreach (Transform child in CarTransformsRoot)
            {
                Gizmos.DrawSphere(child.position, 0.5f);
            }
        }

        /// <summary>
        /// For each database car i, creates an empty slot named i under CarTransformsRoot, a car
        /// copy under carsRoot at that slot, and a panel under carStatsDisplaysRoot; slot i and
        /// panel i share child index i.
        /// </summary>
        private void SpawnCars()
        {
            var garageManager = GarageManager.Instance;

            var allCars = garageManager.CarDatabase.Cars;
            for (var i = 0; i < allCars.Count; i++)
            {
                var carPrefab = allCars[i];
                var carId = carPrefab.ID;

                // parent root
                var parent = new GameObject(i.ToString());
                var parentTransform = parent.transform;
                parentTransform.parent = CarTransformsRoot;
                parentTransform.localRotation = Quaternion.identity;

                if (i == 0)
                {
                    parentTransform.localPosition = Vector3.zero;
                }
                else
                {
                    // Slot i lands at i*CarSpacing along local x; with spacing 4 the slots sit at
                    // 0, 4, 8. This assumes CarTransformsRoot had no children before.
                    var prevParent = CarTransformsRoot.GetChild(i - 1);
                    var localPosition = prevParent.localPosition;
                    localPosition.x += CarSpacing;
                    parentTransform.localPosition = localPosition;
                }

                // car
                var carInstance = (AdvancedCar) Instantiate(carPrefab, parentTransform.position, parentTransform.rotation);
                // Parenting to carsRoot rather than the slot lets one SetActive call hide every
                // car while the slots stay as markers.
                carInstance.transform.parent = carsRoot;

                foreach (var collider in carInstance.CarVisuals.Colliders)
                {
                    collider.enabled = false;
                }

                // cardisplay
                var display = (CarStatsDisplay) Instantiate(CarStatsDisplayPrefab);
                display.transform.parent = carStatsDisplaysRoot;
                display.SetCarID(carId);
            }

            // by default, inactive
            carsRoot.gameObject.SetActive(false);
            carStatsDisplaysRoot.gameObject.SetActive(false);
        }

        /// <summary>
        /// Projects each slot through the main camera, replaces viewport y with CarStatViewportY
        /// and converts back with the GUI camera; a slot at viewport x 0.4 gets its panel at (0.4,
        /// CarStatViewportY), so panels track the cars while scrolling.
        /// </summary>
        private void UpdateDisplayPositions()
        {
            var cam = Camera.main;
            var guiCam = ZalvaTor.Gui.GuiManager.Instance.GuiCamera;

            // for every display
            for (var i = 0; i < carStatsDisplaysRoot.childCount; i++)
            {
                var display = carStatsDisplaysRoot.GetChild(i);
                var carTransform = CarTransformsRoot.GetChild(i);

                var carViewportPos = cam.WorldToViewportPoint(carTransform.position);
                carViewportPos.y = CarStatViewportY;

                var realPos = guiCam.ViewportToWorldPoint(carViewportPos);
                display.position = realPos;
            }
        }

        [ContextMenu("Test unlock cars")]
        private void TestUnlockAllCars()
        {
            var instance = GarageManager.Instance;

            foreach (var car in instance.CarDatabase.Cars)
            {
                instance.SetCarUnlocked(car.ID, true);
            }
        }
    }
}
