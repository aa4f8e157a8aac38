/*
 * Runs a timed destruction mission: the player scores by hitting loose physics objects and by
 * wrecking traffic cars, and wins if the score reaches TargetScore before time runs out or the run
 * ends another way. Collision callbacks from the player car feed points into a combo buffer.
 * UpdateGameMode then flushes that buffer with a growing multiplier after a quiet interval, and it
 * also counts down and explodes cars that were hit hard. Arrest, a broken car or the countdown
 * each record a failure reason and call EvaluateFinish, which flushes any pending combo before it
 * compares the score. The HUD part is fetched in AwakeGameMode, so every score setter depends on
 * that call having run first.
 */
using System.Collections.Generic;
using System.Text;
using ZalvaTor.Gui.Hud;
using ZalvaTor.Props.Vehicles.Cars.BaseCar;
using ZalvaTor.Tools.Timing;
using OpenCity.Gameplay.GameModes.Default;
using OpenCity.Gui.Hud.Parts;
using OpenCity.Management.Camera;
using OpenCity.World.Traffic;
using UnityEngine;
using ZalvaTor.Core.Managers;

namespace OpenCity.Gameplay.GameModes.Destruction
{
    public class DestructionGameMode : ChunkDefaultGameMode
    {
        /// <summary>
        /// Returned by GetKeyPrefix.
        /// </summary>
        private const string keyPrefix = "Destruction";

        /// <summary>
        /// Seconds a hard-hit car waits in carRemovals before it explodes and is scored.
        /// </summary>
        private const float carRemovalTime = 1f;

        #region Member

        /// <summary>
        /// Counts up from the moment chunks load and is stopped in OnFinished.
        /// </summary>
        public Timer ElapsedTimeTimer;

        public float MaxTime = 180f;

        public int TargetScore = 25000;

        /// <summary>
        /// Applied once to the player car's max health and rigidbody mass in OnChunksLoaded.
        /// </summary>
        public float HealthMultiplier = 2f;
        public float MassMultiplier = 2f;

        public TrafficSpawnJob PoliceSpawnJob;

        public ScoreText ScoreTextPrefab;

        #endregion

        #region Camera

        public List<CameraController> CameraControllers = new List<CameraController>();

        #endregion

        #region Score

        /// <summary>
        /// Reused for every floating "+N" label so each label does not build a new string piece by
        /// piece.
        /// </summary>
        private StringBuilder scoreTextSb = new StringBuilder(10);

        private int score;
        private int scoreBuffer;

        /// <summary>
        /// Seconds without a fresh contact before the buffered combo is banked into Score.
        /// </summary>
        public float MaxContactInterval = 3f;

        /// <summary>
        /// Added to the multiplier for each scoring hit after the first in a combo: three hits give
        /// x1.2.
        /// </summary>
        public float ScoreMultiplierAdd = 0.1f;

        private float currentContactInterval;
        /// <summary>
        /// Becomes 1 on the first hit of a combo and is reset to 0 on flush; SetScoreBuffer shows
        /// this value next to the buffer.
        /// </summary>
        private float currentScoreMultiplier;

        #endregion

        #region HUD Member

        private DestructionHudPart destructionHudPart;

        #endregion

        #region MissionState

        public MissionFailedReason FailedReason { get; private set; }

        #endregion

        #region Properties

        public int Score
        {
            get { return score; }
            set { SetScore(value); }
        }

        public int ScoreBuffer
        {
            get { return scoreBuffer; }
            set { SetScoreBuffer(value); }
        }

        #endregion

        /// <summary>
        /// Keyed by car so a car that is hit again while its countdown runs is not queued twice.
        /// </summary>
        private Dictionary<Car, CarRemovalJob> carRemovals = new Dictionary<Car, CarRemovalJob>();

        protected override void AwakeGameMode()
        {
            base.AwakeGameMode();

            destructionHudPart = HudManager.GetHudPart<DestructionHudPart>();

            // The high score is read under PlayerPrefsKeyBest, which comes from the base game
            // mode.
            var highScore = PlayerPrefs.GetInt(PlayerPrefsKeyBest);
            destructionHudPart.TextHighScore.text = "High score: " + highScore;

            // Goes through the setters rather than the fields so the HUD texts are written and the
            // buffer label starts hidden.
            SetScore(0);
            SetScoreBuffer(0);

            var trafficManager = TrafficManager.Instance;
            trafficManager.StartDelay = 0;
            if (PoliceSpawnJob != null)
            {
                var policeSpawnJob = trafficManager.RegisterSpawnJob(PoliceSpawnJob);
                // Cop cars from this job are passed to ConfigureCopCar as they spawn.
                policeSpawnJob.OnCarSpawned += ConfigureCopCar;
            }

            foreach (var c in CameraControllers)
            {
                CameraManager.AddCameraController(c);
            }
        }

        protected override void OnChunksLoaded()
        {
            base.OnChunksLoaded();

            // The mission countdown starts only once chunks are loaded, so loading time is not
            // counted against MaxTime.
            MainTimer.StartCountDown(MaxTime, OnTimeReached);
            ElapsedTimeTimer = new Timer();
            // float.MaxValue as the limit lets this timer run until it is disabled in OnFinished.
            ElapsedTimeTimer.StartCountUp(float.MaxValue, null);

            var fontProperties = MessageHudPart.FontProperties.Default;
            fontProperties.FontSize = 30;
            fontProperties.FontStyle = FontStyle.Italic;
            fontProperties.ViewportPosition = new Vector2(0.5f, 0.6f);
            hudMsg.ShowMessage("Destroy as much as you can!", 0.2f, 5f, 0.4f, fontProperties);

            PlayerCar.OnContact += OnPlayerCollision;
            // Health is set to the new maximum so the car starts at full health rather than at its
            // old value.
            PlayerCar.CarDamage.MaxHealth *= HealthMultiplier;
            PlayerCar.CarDamage.Health = PlayerCar.CarDamage.MaxHealth;

            PlayerCar.rigidbody.mass *= MassMultiplier;

            hudCar.ButtonToggleCamera.gameObject.SetActive(false);
        }

        protected override void UpdateGameMode()
        {
            // Until chunks load, neither the base update nor scoring runs.
            if (!areChunksLoaded)
            {
                return;
            }

            base.UpdateGameMode();

            UpdateScore();
            UpdateCarRemovals();
        }

        private void UpdateScore()
        {
            if (scoreBuffer > 0)
            {
                // The interval grows only while a combo is pending; AddScoreToBuffer and OnCarHit
                // set it back to 0, so a combo is banked after MaxContactInterval seconds without
                // a new contact.
                if ((currentContactInterval += Time.deltaTime) >= MaxContactInterval)
                {
                    FlushScoreBuffer();
                }
            }
        }

        private void UpdateCarRemovals()
        {
            if (carRemovals.Count == 0)
            {
                return;
            }

            // Finished jobs are gathered first and removed afterwards, because removing from a
            // dictionary while enumerating its Values throws.
            var destroyedJobs = new List<CarRemovalJob>();
            foreach (var job in carRemovals.Values)
            {
                job.Time += Time.deltaTime;
                if (job.Time >= carRemovalTime)
                {
                    destroyedJobs.Add(job);
                }
            }

            if (destroyedJobs.Count > 0)
            {
                var trafficManager = TrafficManager.Instance;
                for (var i = 0; i < destroyedJobs.Count; i++)
                {
                    var job = destroyedJobs[i];
                    var destroyedCar = job.Car;

                    carRemovals.Remove(destroyedCar);

                    var meshFilters = destroyedCar.CarVisuals.Meshes;
                    if (meshFilters.Length > 0)
                    {
                        var mesh = meshFilters[0].sharedMesh;
                        // Score is taken from the first mesh only, and the label is placed at the
                        // car before DestroyCar removes it.
                        AddScoreToBuffer(CalculateScoreForMesh(mesh, meshFilters[0].transform.lossyScale), destroyedCar.transform);
                    }

                    var effectManager = EffectManager.Instance;
                    var expl = (ParticleSystem)Instantiate(effectManager.CarExplosionEffect, destroyedCar.transform.position, destroyedCar.transform.rotation);
                    expl.transform.parent = transform;

                    trafficManager.DestroyCar(destroyedCar);
                }
            }
        }

        /// <summary>
        /// Scores the diagonal of the mesh's bounds after scaling by the object's lossy scale,
        /// times 20. For example, bounds of 2x1x4 at scale 1 give sqrt(21) ≈ 4.58, which becomes 92
        /// points. Tiny meshes round to 0, which AddScoreToBuffer ignores.
        /// </summary>
        private int CalculateScoreForMesh(Mesh mesh, Vector3 scale)
        {
            var sizeWorld = mesh.bounds.size;
            var sizeScaled = Vector3.Scale(sizeWorld, scale);

            return Mathf.RoundToInt(sizeScaled.magnitude * 20);
        }

        private void FlushScoreBuffer()
        {
            // A combo of 300 and 200 points banked at x1.1 adds round(500 * 1.1) = 550.
            var bufferScore = Mathf.RoundToInt(scoreBuffer * currentScoreMultiplier);
            Score += bufferScore;

            // Clearing the buffer hides its HUD label, and the multiplier reset lets the next hit
            // start a new combo at x1.
            ScoreBuffer = 0;
            currentScoreMultiplier = 0;
        }

        private void AddScoreToBuffer(int score, Transform target)
        {
            if (score == 0)
            {
                return;
            }

            // The label is skipped if the target object is already destroyed, but the points are
            // still buffered.
            if (target)
            {
                var scoreText = (ScoreText)Instantiate(ScoreTextPrefab, target.position, target.rotation);

                scoreTextSb.Length = 0;
                scoreTextSb.Append('+');
                scoreTextSb.Append(score);
                scoreText.TextMesh.text = scoreTextSb.ToString();
                scoreText.transform.parent = transform;
            }

            // The multiplier is updated before ScoreBuffer is set so the HUD label shows the new
            // multiplier.
            if (ScoreBuffer == 0)
            {
                currentScoreMultiplier = 1;
            }
            else
            {
                currentScoreMultiplier += ScoreMultiplierAdd;
            }

            ScoreBuffer += score;
            currentContactInterval = 0;
        }

        #region Functions

        private void SetScoreBuffer(int score)
        {
            scoreBuffer = score;

            var textMesh = destructionHudPart.TextScoreBuffer;

            if (scoreBuffer == 0)
            {
                textMesh.gameObject.SetActive(false);
            }
            else
            {
                textMesh.gameObject.SetActive(true);
                textMesh.text = string.Format("{0} x{1:0.00}", scoreBuffer, currentScoreMultiplier);
            }
        }

        private void SetScore(int score)
        {
            this.score = score;

            destructionHudPart.TextScore.text = "Score: " + score + "/" + TargetScore;
        }

        /// <summary>
        /// Each contact with a car is forwarded to OnCarHit. Any other collider is tagged "Touched"
        /// on its first contact so it scores at most once. Only colliders on a non-kinematic
        /// rigidbody that carries a MeshFilter earn points. Static or kinematic objects are tagged
        /// but give nothing.
        /// </summary>
        private void OnPlayerCollision(Collision collision)
        {
            for (var i = 0; i < collision.contacts.Length; i++)
            {
                var contact = collision.contacts[i];
                var otherCollider = contact.otherCollider;
                var otherCar = otherCollider.attachedRigidbody != null ? otherCollider.attachedRigidbody.GetComponent<Car>() : null;
                if (otherCar != null)
                {
                    OnCarHit(otherCar, contact, collision.relativeVelocity);
                    continue;
                }
                if (otherCollider.tag == "Touched")
                {
                    continue;
                }
                otherCollider.tag = "Touched";
                var attachedRigidbody = otherCollider.attachedRigidbody;
                if (attachedRigidbody != null && !attachedRigidbody.isKinematic)
                {
                    var meshFilter = attachedRigidbody.GetComponent<MeshFilter>();
                    if (meshFilter != null)
                    {
                        var mesh = meshFilter.sharedMesh;
                        var lossyScale = attachedRigidbody.transform.lossyScale;
                        AddScoreToBuffer(CalculateScoreForMesh(mesh, lossyScale), attachedRigidbody.transform);
                    }
                }
            }
        }

        /// <summary>
        /// A car hit keeps a running combo alive without adding points. It queues the car for
        /// explosion only when the relative collision speed exceeds 5.
        /// </summary>
        private void OnCarHit(Car car, ContactPoint contact, Vector3 velocity)
        {
            if (ScoreBuffer > 0)
            {
                currentContactInterval = 0;
            }

            if (velocity.magnitude > 5 && !carRemovals.ContainsKey(car))
            {
                carRemovals[car] = new CarRemovalJob { Car = car };
            }
        }

        #endregion

        #region Overrides

        protected override string GetKeyPrefix()
        {
            return keyPrefix;
        }

        protected override void OnPlayerArrested()
        {
            FailedReason = MissionFailedReason.Arrested;
            EvaluateFinish();
        }

        protected override void OnPlayerCarBroken()
        {
            FailedReason = MissionFailedReason.CarBroken;
            EvaluateFinish();
        }

        private void OnTimeReached()
        {
            FailedReason = MissionFailedReason.TimeUp;
            EvaluateFinish();
        }

        private void EvaluateFinish()
        {
            // Flushing first means points still in the combo count toward the win check.
            FlushScoreBuffer();
            Finish(Score >= TargetScore, true);
        }

        protected override void OnFinished(bool playerWon)
        {
            base.OnFinished(playerWon);

            // Unsubscribing stops collisions after the mission from adding points.
            PlayerCar.OnContact -= OnPlayerCollision;
            ElapsedTimeTimer.Enabled = false;
        }

        public override ZalvaTor.Gui.Menu.Menu GetResultMenu()
        {
            return ZalvaTor.Gui.Menu.MenuManager.Instance.GetMenu<DestructionResultMenu>();
        }

        public override string GetResultText(out Color color)
        {
            // PlayerWon selects green and the win text; otherwise the reason recorded by the
            // failure handler picks a red message.
            var resultText = string.Empty;

            if (PlayerWon)
            {
                color = Color.green;

                resultText = "Mission completed!";
            }
            else
            {
                color = Color.red;

                switch (FailedReason)
                {
                    case MissionFailedReason.Arrested:
                        resultText = "You were arrested!";
                        break;
                    case MissionFailedReason.CarBroken:
                        resultText = "Your car broke down!";
                        break;
                    case MissionFailedReason.TimeUp:
                        resultText = "Time's up!";
                        break;
                }
            }

            return resultText;
        }

        #endregion

        #region Nested type: CarRemovalJob

        /// <summary>
        /// Time holds the seconds since the car was queued; UpdateCarRemovals advances it each
        /// frame.
        /// </summary>
        private class CarRemovalJob
        {
            public Car Car;
            public float Time;
        }

        #endregion

        /// <summary>
        /// Set immediately before EvaluateFinish so GetResultText can explain a loss.
        /// </summary>
        public enum MissionFailedReason
        {
            Arrested,
            CarBroken,
            TimeUp
        }
    }
}
