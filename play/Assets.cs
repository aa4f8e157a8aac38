// What the engine would load from the game's prefabs and asset files: each prefab with its
// components and every field that their Awake and Start read. Placeholder art only: a sprite or a
// mesh is a size, a sound is a length, an animation is a name.
using System.Collections.Generic;
using LordaRel;
using OpenCity.Gameplay;
using OpenCity.Gameplay.Components;
using OpenCity.Gameplay.GameModes;
using OpenCity.Gameplay.GameModes.BankRobber;
using OpenCity.Gameplay.GameModes.Destruction;
using OpenCity.Gameplay.GameModes.Retrieval;
using OpenCity.Gameplay.GameModes.Survival;
using OpenCity.Gui.Hud.Components;
using OpenCity.Gui.Hud.Parts;
using OpenCity.Gui.Menus;
using OpenCity.Gui.Menus.Garage;
using OpenCity.Gui.Menus.Garage.Components;
using OpenCity.Management;
using OpenCity.Management.Camera;
using OpenCity.Management.CarManagement;
using OpenCity.World.Traffic;
using OpenCity.World.Traffic.Roads;
using UnityEngine;
using ZalvaTor.Audio;
using ZalvaTor.Core;
using ZalvaTor.Core.Managers;
using ZalvaTor.Core.Pooling;
using ZalvaTor.Gameplay.Achievement;
using ZalvaTor.Gameplay.Mission;
using ZalvaTor.Gui;
using ZalvaTor.Gui.Components;
using ZalvaTor.Gui.Hud.Components;
using ZalvaTor.Gui.Hud.Parts;
using ZalvaTor.Gui.Menu;
using ZalvaTor.Input;
using ZalvaTor.Props.Vehicles.Cars;
using ZalvaTor.Props.Vehicles.Cars.AdvancedCar;
using ZalvaTor.Props.Vehicles.Cars.AdvancedCar.Components;
using ZalvaTor.Props.Vehicles.Cars.AdvancedCar.Stats;
using ZalvaTor.Props.Vehicles.Cars.BaseCar;
using ZalvaTor.Props.Vehicles.Cars.SimpleCar;
using ZalvaTor.Props.Vehicles.Cars.SimpleCar.Components;

public static class Assets
{
    /// <summary>
    /// Each static holds one made prefab or asset, so later Make steps can wire references to it.
    /// </summary>
    public static AwesomeCore Core;
    public static CarDatabase CarDatabase;
    public static AdvancedCar Rebel, Viper;
    public static Bulldozer Dozer;
    public static SimpleCar Taxi;
    public static AdvancedCar Police;
    public static MissionDatabase MissionDatabase;
    public static Mission BankRobberClassic, BankRobberEasy, Destruction, Survival, Retrieval;
    public static AchievementDatabase Achievements;
    public static MissionAchievement ViperAchievement, DozerAchievement;
    public static Menu MainMenu, QuickGame, Garage, MissionSelect, PauseMenu, GameOver;
    public static HudPart[] CityHud;
    public static GameObject Crate;
    public static List<GameObject> Chunks;
    public static ParticleSystem WoodBreak, Explosion;
    public static AudioClip WoodBreaking, PropHit;

    /// <summary>
    /// Makes every prefab and asset, outside any scene.
    /// </summary>
    public static void Make()
    {
        Engine.Asset(() =>
        {
            // The order matters. MakeMissions uses Taxi, Police, Viper and Dozer from MakeCars.
            // MakeMenus uses the missions and achievements. MakeCore reads CarDatabase and
            // Achievements, so it runs last. The lambda returns the finished core.
            MakeWorld();
            MakeCars();
            MakeMissions();
            MakeMenus();
            MakeCore();
            return Core;
        });
    }

    private static GameObject Child(Transform parent, string name, float x, float y, float z = 0)
    {
        // The object is parented before its position is set, so x, y and z are local to parent. z
        // defaults to 0 for the flat GUI and menu layouts.
        GameObject go = new GameObject(name);
        go.transform.parent = parent;
        go.transform.localPosition = new Vector3(x, y, z);
        return go;
    }

    private static T Root<T>(string name) where T : Component
    {
        // Makes a top-level object named as given that carries just T. It is used for menu, mode,
        // HUD and manager roots.
        return new GameObject(name).AddComponent<T>();
    }

    /// <summary>
    /// A touchable GUI element: a sprite of the given size with a box collider to match.
    /// </summary>
    private static T Gui<T>(Transform parent, string name, float x, float y, float width, float height) where T : Component
    {
        GameObject go = Child(parent, name, x, y);
        go.AddComponent<SpriteRenderer>().sprite = new Sprite(new Vector2(width, height));
        // The collider matches the sprite's width and height and is 0.1 deep. Because a collider
        // exists, GuiComponent.UpdateBoundsAutomatic takes its bounds rather than the sprite's.
        go.AddComponent<BoxCollider>().size = new Vector3(width, height, 0.1f);
        return go.AddComponent<T>();
    }

    private static Button Button(Transform parent, string name, float x, float y)
    {
        // Standard buttons are 3 by 0.8 units. Smaller or differently shaped controls call Gui
        // directly with their own size.
        return Gui<Button>(parent, name, x, y, 3f, 0.8f);
    }

    private static TextMesh Text(Transform parent, string name, float x, float y, string text = "")
    {
        TextMesh mesh = Child(parent, name, x, y).AddComponent<TextMesh>();
        mesh.text = text;
        mesh.fontSize = 32;
        return mesh;
    }

    private static SpriteRenderer Icon(Transform parent, string name, float x, float y)
    {
        SpriteRenderer icon = Child(parent, name, x, y).AddComponent<SpriteRenderer>();
        // Icons are 0.5-unit square sprites with no collider, so they only show state and take no
        // touches.
        icon.sprite = new Sprite(new Vector2(0.5f, 0.5f));
        return icon;
    }

    private static Mesh Box(float width, float height, float length)
    {
        // This is a placeholder mesh with only a name and bounds. For example, Box(80, 20, 80)
        // reaches ±40 in x and z and ±10 in y around the origin.
        return new Mesh { name = "Box", bounds = new Bounds(Vector3.zero, new Vector3(width, height, length)) };
    }

    private static void MakeWorld()
    {
        Chunks = new List<GameObject>();
        // These names match the words in the city level text below, and ChunkStreamingManager
        // finds prefabs by exactly those names. An 80-unit box placed every 100 units leaves a
        // 20-unit gap between neighbouring chunks.
        foreach (string chunk in new[] { "Block", "Park" })
        {
            GameObject go = new GameObject(chunk);
            go.AddComponent<MeshFilter>().sharedMesh = Box(80, 20, 80);
            go.AddComponent<MeshRenderer>();
            Chunks.Add(go);
        }

        Crate = new GameObject("Crate");
        Crate.layer = LayerMask.NameToLayer("Props");
        // The crate's collider matches its 1.5-unit mesh.
        Crate.AddComponent<Rigidbody>().mass = 30;
        Crate.AddComponent<MeshFilter>().sharedMesh = Box(1.5f, 1.5f, 1.5f);
        Crate.AddComponent<MeshRenderer>();
        Crate.AddComponent<BoxCollider>().size = new Vector3(1.5f, 1.5f, 1.5f);

        WoodBreak = Root<ParticleSystem>("WoodBreak");
        Explosion = Root<ParticleSystem>("Explosion");
        WoodBreaking = new AudioClip("WoodBreaking", 0.8f);
        PropHit = new AudioClip("PropHit", 0.3f);
    }

    /// <summary>
    /// A car: a body box with its mesh, a centre of mass, four wheel anchors each with a wheel
    /// collider, and for an advanced car its gears, damage, visuals and stats.
    /// </summary>
    public static T Car<T>(string id, string name, float maxSpeedKmh, float motorForce) where T : Car
    {
        // Cars made without a mass weigh 1200; only the bulldozer passes its own.
        return Car<T>(id, name, maxSpeedKmh, motorForce, 1200);
    }

    private static T Car<T>(string id, string name, float maxSpeedKmh, float motorForce, float mass) where T : Car
    {
        return Engine.Asset(() =>
        {
            GameObject go = new GameObject(name);
            BoxCollider body = go.AddComponent<BoxCollider>();
            // The body collider and the mesh share one 2 by 1.5 by 4 size, with the long side
            // along z, the car's forward.
            body.size = new Vector3(2, 1.5f, 4);
            MeshFilter mesh = go.AddComponent<MeshFilter>();
            mesh.sharedMesh = Box(2, 1.5f, 4);
            go.AddComponent<MeshRenderer>();
            T car = go.AddComponent<T>();
            car.rigidbody.mass = mass;
            car.ID = id;
            car.MaxSpeedKmh = maxSpeedKmh;
            car.MotorForce = motorForce;
            // The centre of mass sits 0.3 below the body's centre.
            car.COM = Child(go.transform, "COM", 0, -0.3f).transform;
            car.WheelAnchors = new List<Transform>();

            AdvancedCar advanced = car as AdvancedCar;
            // Only advanced cars keep a list of their wheel colliders. Other cars get the
            // colliders as children but no list.
            if (advanced != null)
                advanced.WheelColliders = new List<WheelCollider>();
            // Index order is front left, front right, rear left, rear right, since +z is forward.
            // Anchors and colliders are made at the same points, so index i in both lists is the
            // same wheel.
            float[] xs = { -0.9f, 0.9f, -0.9f, 0.9f }, zs = { 1.4f, 1.4f, -1.4f, -1.4f };
            for (int i = 0; i < 4; i++)
            {
                car.WheelAnchors.Add(Child(go.transform, "Wheel" + i, xs[i], -0.5f, zs[i]).transform);
                WheelCollider wheel = Child(go.transform, "WheelCollider" + i, xs[i], -0.5f, zs[i]).AddComponent<WheelCollider>();
                if (advanced != null)
                    advanced.WheelColliders.Add(wheel);
            }

            if (advanced != null)
            {
                // Gear ranges scale with top speed and overlap. At 100 km/h the ranges are 0 to
                // 40, 30 to 80 and 70 to 120 km/h.
                advanced.Gears = new List<Gear>
                {
                    new Gear { Acceleration = 2f, MinSpeed = 0, MaxSpeed = maxSpeedKmh * 0.4f },
                    new Gear { Acceleration = 1.5f, MinSpeed = maxSpeedKmh * 0.3f, MaxSpeed = maxSpeedKmh * 0.8f },
                    new Gear { Acceleration = 1f, MinSpeed = maxSpeedKmh * 0.7f, MaxSpeed = maxSpeedKmh * 1.2f }
                };
                // Reverse has a negative MaxSpeed, -30 km/h for a 100 km/h car.
                advanced.ReverseGear = new Gear { Acceleration = 1f, MinSpeed = 0, MaxSpeed = -maxSpeedKmh * 0.3f };
                AdvancedCarDamage damage = go.AddComponent<AdvancedCarDamage>();
                // With 2 health per m/s of impact speed, a 20 m/s crash costs 40 health.
                damage.DamagePerImpactSpeed = 2f;
                AdvancedCarVisuals visuals = go.AddComponent<AdvancedCarVisuals>();
                visuals.HoodCameraTransform = Child(go.transform, "Hood", 0, 1.1f, 0.8f).transform;
                // Only the body collider is listed. The wheel colliders stay out of Colliders.
                visuals.Colliders = new Collider[] { body };
                visuals.Meshes = new[] { mesh };
                // All ratings stay 0 until Stats sets them.
                go.AddComponent<CarStats>();
            }
            return car;
        });
    }

    private static void Stats(AdvancedCar car, int handling, int speed, int attack, int armor)
    {
        // Every car passed here comes from Car<AdvancedCar> or Car<Bulldozer>, so the CarStats
        // component exists. Ratings count segments, and each garage bar has five.
        CarStats stats = car.GetComponent<CarStats>();
        stats.Handling = handling;
        stats.Speed = speed;
        stats.Attack = attack;
        stats.Armor = armor;
    }

    private static SimpleCar TrafficCar(string id, string name, float maxSpeedKmh)
    {
        // Traffic cars use a motor force of 0.5 against 5 to 8 for the player cars.
        SimpleCar car = Car<SimpleCar>(id, name, maxSpeedKmh, 0.5f);
        car.ProcessInput = false;
        // The curve runs from 0.4 at key 0 down to 0.15 at key 1.
        car.FrictionCurve = new AnimationCurve(new Keyframe(0, 0.4f), new Keyframe(1, 0.15f));
        // Simple cars have no visuals component of their own, so one is added with the body mesh.
        car.gameObject.AddComponent<SimpleCarVisuals>().Meshes = new[] { car.GetComponent<MeshFilter>() };
        return car;
    }

    private static void MakeCars()
    {
        // The IDs are the keys other data refers to, such as the achievement IDs that unlock Viper
        // and Bulldozer.
        Rebel = Car<AdvancedCar>("REBEL_001", "Rebel", 100, 6);
        Stats(Rebel, 3, 3, 2, 2);
        Viper = Car<AdvancedCar>("VIPER_002", "Viper", 130, 8);
        Stats(Viper, 4, 4, 2, 1);
        // At 4000, the bulldozer weighs more than three times a 1200 car.
        Dozer = Car<Bulldozer>("BULLDOZER_003", "Bulldozer", 50, 5, 4000);
        // The hinge sits 0.5 ahead of the centre. Reparenting keeps world positions, so the front
        // pair (indices 0 and 1) stays in place while now following the hinge.
        Dozer.Hinge = Child(Dozer.transform, "Hinge", 0, 0, 0.5f).transform;
        for (int i = 0; i < 2; i++)
        {
            Dozer.WheelAnchors[i].parent = Dozer.Hinge;
            Dozer.WheelColliders[i].transform.parent = Dozer.Hinge;
        }
        // The bulldozer's MaxHealth is set to 300; no other car's is set here.
        Dozer.GetComponent<AdvancedCarDamage>().MaxHealth = 300;
        Stats(Dozer, 1, 1, 5, 5);
        CarDatabase = ScriptableObject.CreateInstance<CarDatabase>();
        // Only the three player cars enter the database. Taxi and Police stay out of the garage.
        CarDatabase.Cars = new List<AdvancedCar> { Rebel, Viper, Dozer };

        Taxi = TrafficCar("TAXI", "Taxi", 40);
        Taxi.gameObject.AddComponent<CivilianCarAI>();
        // The police car gets no Stats call, so its ratings stay 0.
        Police = Car<AdvancedCar>("POLICE", "Police", 100, 6);
    }

    private static TrafficSpawnJob Job(Car car, int count, float interval)
    {
        // Each job holds one prefab, so TrafficManager's random pick always yields that car. With
        // Job(Taxi, 4, 1f), the first taxi spawns on the first eligible update and the rest one
        // per second, until four are alive.
        TrafficSpawnJob job = new TrafficSpawnJob { CarCount = count, SpawnInterval = interval };
        job.CarPrefabs.Add(car);
        return job;
    }

    private static T Mode<T>(string name, HudPart hud, Menu result, Vector3 spawn, float yaw) where T : OcGameMode
    {
        // Every mode gets one HUD part, one result menu, one spawn point and the same four-taxi
        // job.
        T mode = Root<T>(name);
        mode.HudPartPrefabs = new[] { hud };
        mode.MenuPrefabs = new[] { result };
        Transform spawnPoint = Child(mode.transform, "Spawn", spawn.x, spawn.y, spawn.z).transform;
        // Yaw turns about y: 0 faces +z and 90 faces +x.
        spawnPoint.rotation = Quaternion.Euler(0, yaw, 0);
        mode.SpawnPoints = new[] { spawnPoint };
        mode.TrafficSpawnJobs = new[] { Job(Taxi, 4, 1f) };
        return mode;
    }

    private static R ResultMenu<R>(string name) where R : Menu
    {
        R menu = Root<R>(name);
        Transform root = menu.transform;
        // Scores sits at y 1, so Current, Last and Best land at 2, 1 and 0 in menu space.
        Transform scores = Child(root, "Scores", 0, 1).transform;
        // Type.GetField(string) finds only public fields. A result menu type without one of these
        // nine names gets null, and SetValue then throws.
        typeof(R).GetField("scoresRoot").SetValue(menu, scores);
        typeof(R).GetField("textTitle").SetValue(menu, Text(root, "Title", 0, 3));
        typeof(R).GetField("textCurrent").SetValue(menu, Text(scores, "Current", 0, 1));
        typeof(R).GetField("textLast").SetValue(menu, Text(scores, "Last", 0, 0));
        typeof(R).GetField("textBest").SetValue(menu, Text(scores, "Best", 0, -1));
        typeof(R).GetField("buttonRestart").SetValue(menu, Button(root, "Replay", -5, -3));
        typeof(R).GetField("buttonMoreGames").SetValue(menu, Button(root, "MoreGames", -1.7f, -3));
        typeof(R).GetField("buttonMainMenu").SetValue(menu, Button(root, "MainMenu", 1.7f, -3));
        typeof(R).GetField("buttonNextMission").SetValue(menu, Button(root, "NextMission", 5, -3));
        // Result menus are stored hidden like the other menus.
        menu.gameObject.SetActive(false);
        return menu;
    }

    private static HudPart TextHud<H>(string name, params string[] texts) where H : HudPart
    {
        H part = Root<H>(name);
        for (int i = 0; i < texts.Length; i++)
            typeof(H).GetField(texts[i]).SetValue(part, Text(part.transform, texts[i].Substring(4), -6, 3.5f - i * 0.6f));
        return part;
    }

    private static Mission Mission(string name, string id, OcGameMode mode, Difficulty difficulty, TextAsset level)
    {
        Mission mission = Root<Mission>(name);
        // The mission's object name and its Name field hold the same text.
        mission.Name = name;
        mission.ID = id;
        mission.GameMode = mode;
        mission.Level = level;
        mission.Difficulty = difficulty;
        return mission;
    }

    private static void MakeMissions()
    {
        // The first line sets the chunk size to 100, followed by four rows of three chunks. By
        // ChunkLevel, row r and column c sit at (c * 100, 0, r * 100), so the two parks fall at
        // (100, 0, 100) and (100, 0, 200).
        TextAsset city = new TextAsset("100\nBlock Block Block\nBlock Park Block\nBlock Park Block\nBlock Block Block\n");
        Vector3 westRoadStart = new Vector3(0, 0, 10);

        BankRobberGameMode robber = Mode<BankRobberGameMode>("BankRobberGameMode",
            TextHud<BankRobberHudPart>("BankRobberHudPart", "TextBestTime"), ResultMenu<BankRobberResultMenu>("BankRobberResultMenu"), westRoadStart, 0);
        // One police car is kept alive, and a lost one is replaced after 5 seconds.
        robber.PoliceSpawnJob = Job(Police, 1, 5f);
        robber.WaypointPositions = new[] { new Vector2(0, 1f), new Vector2(0, 2f) };
        Transform finish = Child(robber.transform, "FinishZone", 0, 0).transform;
        // The finish box is 20 by 6 by 20 and sits at the mode's origin.
        finish.gameObject.AddComponent<BoxCollider>().size = new Vector3(20, 6, 20);
        robber.FinishZone = finish.gameObject.AddComponent<FinishZone>();
        robber.FinishZonePosition = new Vector2(0, 2.9f);

        DestructionGameMode destruction = Mode<DestructionGameMode>("DestructionGameMode",
            TextHud<DestructionHudPart>("DestructionHudPart", "TextScore", "TextHighScore", "TextScoreBuffer"),
            ResultMenu<DestructionResultMenu>("DestructionResultMenu"), new Vector3(10, 0, 0), 90);
        destruction.TargetScore = 200;
        destruction.HealthMultiplier = 1;
        // Destruction also keeps one police car but waits 10 seconds to replace it.
        destruction.PoliceSpawnJob = Job(Police, 1, 10f);
        ScoreText scoreText = Root<ScoreText>("ScoreText");
        scoreText.TextMesh = scoreText.GetComponent<TextMesh>();
        destruction.ScoreTextPrefab = scoreText;

        SurvivalGameMode survival = Mode<SurvivalGameMode>("SurvivalGameMode",
            Root<SurvivalHud>("SurvivalHud"), ResultMenu<SurvivalResultMenu>("SurvivalResultMenu"), westRoadStart, 0);
        // Low keeps one police car alive and Medium two, each replaced 5 seconds after loss.
        survival.PoliceSpawnJobLow = Job(Police, 1, 5f);
        survival.PoliceSpawnJobMedium = Job(Police, 2, 5f);

        RetrievalGameMode retrieval = Mode<RetrievalGameMode>("RetrievalGameMode",
            TextHud<RetrievalHudPart>("RetrievalHudPart", "TextBestTime"), ResultMenu<RetrievalResultMenu>("RetrievalResultMenu"), westRoadStart, 0);
        retrieval.PickupPrefab = Zone("Pickup");
        retrieval.PickupPosition = new Vector2(0, 1.5f);
        retrieval.DropoffPrefab = Zone("Dropoff");
        retrieval.DropoffPosition = new Vector2(-0.2f, 0.1f);
        retrieval.WaypointPrefab = Root<RetrievalWaypoint>("WaypointMarker");
        retrieval.WaypointToTarget = new[] { new Vector2(0, 0.8f) };
        retrieval.WaypointsToDropoff = new[] { new Vector2(0, 0.8f), new Vector2(0, 0.3f) };

        // Both bank robber missions share one mode object and differ only in difficulty. All five
        // missions use the same city level.
        BankRobberEasy = Mission("Bank robber easy", "BANKROBBER_EASY", robber, Difficulty.Low, city);
        BankRobberClassic = Mission("Bank robber classic", "BANKROBBER_CLASSIC", robber, Difficulty.Medium, city);
        Destruction = Mission("Destruction", "DESTRUCTION", destruction, Difficulty.Medium, city);
        Survival = Mission("Survival", "SURVIVAL", survival, Difficulty.Low, city);
        Retrieval = Mission("Retrieval", "RETRIEVAL", retrieval, Difficulty.Medium, city);
        MissionDatabase = ScriptableObject.CreateInstance<MissionDatabase>();
        // The database order differs from the mission select order, which MakeMenus sets itself.
        MissionDatabase.Missions = new List<Mission> { BankRobberClassic, BankRobberEasy, Destruction, Survival, Retrieval };

        ViperAchievement = Root<MissionAchievement>("ViperAchievement");
        ViperAchievement.ID = "UNLOCK_VIPER";
        ViperAchievement.UnlockCarPrefab = Viper;
        // Viper lists both bank robber missions; the bulldozer lists only Destruction.
        ViperAchievement.Missions = new List<Mission> { BankRobberEasy, BankRobberClassic };
        DozerAchievement = Root<MissionAchievement>("DozerAchievement");
        DozerAchievement.ID = "UNLOCK_BULLDOZER";
        DozerAchievement.UnlockCarPrefab = Dozer;
        DozerAchievement.Missions = new List<Mission> { Destruction };
        Achievements = ScriptableObject.CreateInstance<AchievementDatabase>();
        Achievements.Achievements = new List<Achievement> { ViperAchievement, DozerAchievement };
    }

    private static Trigger Zone(string name)
    {
        Trigger zone = Root<Trigger>(name);
        BoxCollider box = zone.GetComponent<BoxCollider>();
        // The 12 by 6 by 12 box is a trigger, so cars pass through it and raise trigger events
        // instead of colliding.
        box.size = new Vector3(12, 6, 12);
        box.isTrigger = true;
        return zone;
    }

    private static void MakeMenus()
    {
        OcMainMenu main = Root<OcMainMenu>("OcMainMenu");
        main.clearMenuStack = true;
        main.disableBackButton = true;
        main.CameraAnimation = new AnimationClip { name = "MenuCamera" };
        main.ButtonQuickGame = Button(main.transform, "QuickGame", 0, 2);
        main.ButtonMyCars = Button(main.transform, "MyCars", 0, 1);
        main.ButtonMissions = Button(main.transform, "Missions", 0, 0);
        main.ButtonMoreGames = Button(main.transform, "MoreGames", 0, -1);
        GameObject promos = Child(main.transform, "Promos", 0, -5);
        promos.AddComponent<SpriteRenderer>().sprite = new Sprite(new Vector2(12, 1.5f));
        // The promo strip has no collider, so its bounds come from its 12 by 1.5 sprite through
        // GuiComponent.GetBounds.
        main.PromoRoot = promos.AddComponent<GuiComponent>();
        main.ButtonPromoHeli = Button(promos.transform, "PromoHeli", -4, 0.3f);
        main.ButtonPromoDino = Button(promos.transform, "PromoDino", 0, 0.3f);
        main.ButtonPromoBus = Button(promos.transform, "PromoBus", 4, 0.3f);
        // Quick game from the main menu plays the classic bank robber mission.
        main.QuickGameMission = BankRobberClassic;
        CarUnlockIndicator viperIcon = Child(main.transform, "ViperIcon", 6, 2).AddComponent<CarUnlockIndicator>();
        viperIcon.CarAchievement = ViperAchievement;
        viperIcon.SpriteCar = Icon(viperIcon.transform, "Car", 0, 0);
        // The lock icon sits offset to the lower right of the car icon.
        viperIcon.SpriteUnlock = Icon(viperIcon.transform, "Lock", 0.3f, -0.3f);
        MainMenu = main;

        QuickGameMenu quick = Root<QuickGameMenu>("QuickGameMenu");
        quick.ButtonBankRobberClassic = Button(quick.transform, "BankRobberClassic", 0, 2);
        quick.ButtonBankRobberEasy = Button(quick.transform, "BankRobberEasy", 0, 1);
        quick.ButtonDestruction = Button(quick.transform, "Destruction", 0, 0);
        quick.ButtonBack = Button(quick.transform, "Back", -7, 4);
        quick.BankRobberClassicMission = BankRobberClassic;
        quick.BankRobberEasyMission = BankRobberEasy;
        quick.DestructionMission = Destruction;
        QuickGame = quick;

        MakeGarage();

        MissionSelectMenu select = Root<MissionSelectMenu>("MissionSelectMenu");
        select.ButtonBack = Button(select.transform, "Back", -7, 4);
        Mission preceding = null;
        float y = 2;
        foreach (Mission mission in new[] { BankRobberEasy, BankRobberClassic, Destruction, Survival, Retrieval })
        {
            // The y-- steps the slots down from 2 to -2. Each slot's PrecedingMission is the one
            // listed before it, so BankRobberEasy gets null and BankRobberClassic gets
            // BankRobberEasy.
            MissionSlot slot = Gui<MissionSlot>(select.transform, "Slot" + mission.ID, 0, y--, 4, 0.8f);
            slot.Mission = mission;
            slot.PrecedingMission = preceding;
            slot.MissionUnlockedSpriteRenderer = Icon(slot.transform, "Lock", 2.3f, 0);
            preceding = mission;
        }
        MissionSelect = select;

        OcPauseMenu pause = Root<OcPauseMenu>("OcPauseMenu");
        pause.buttonResume = Button(pause.transform, "Resume", 0, 2);
        pause.buttonRestart = Button(pause.transform, "Restart", 0, 1);
        pause.buttonQuit = Button(pause.transform, "Quit", 0, 0);
        pause.buttonSound = Button(pause.transform, "Sound", 0, -1);
        pause.buttonInputSteeringWheel = Button(pause.transform, "InputWheel", -5, 2);
        pause.buttonInputArrows = Button(pause.transform, "InputArrows", -5, 1);
        pause.buttonInputGyroscope = Button(pause.transform, "InputGyro", -5, 0);
        pause.indicatorSteeringWheel = Icon(pause.transform, "WheelIndicator", -3, 2);
        pause.indicatorArrows = Icon(pause.transform, "ArrowsIndicator", -3, 1);
        pause.indicatorGyroscope = Icon(pause.transform, "GyroIndicator", -3, 0);
        // The two status sprites differ only by name.
        pause.spriteStatusEnabled = new Sprite(new Vector2(0.5f, 0.5f)) { name = "Enabled" };
        pause.spriteStatusDisabled = new Sprite(new Vector2(0.5f, 0.5f)) { name = "Disabled" };
        PauseMenu = pause;

        GameOverMenu gameOver = Root<GameOverMenu>("GameOverMenu");
        gameOver.disableBackButton = true;
        gameOver.TextTitle = Text(gameOver.transform, "Title", 0, 2);
        GameOver = gameOver;

        // This order is kept in CityHud.
        CityHud = new HudPart[] { MakeCarHud(), MakeMessageHud(), MakeArrowHud(), MakeDamageAndTimeHud(), MakeMainHud() };

        // Menus are saved hidden: each wakes when it is first shown.
        foreach (Menu menu in new[] { MainMenu, QuickGame, Garage, MissionSelect, PauseMenu, GameOver })
            menu.gameObject.SetActive(false);
    }

    /// <summary>
    /// The garage shows its cars in the world: the menu sits in front of the GUI camera, so its
    /// camera target and car row are placed back by the GUI's offset.
    /// </summary>
    private static void MakeGarage()
    {
        // The garage camera sits at (-988, -998, -945) in menu space and the car row at (-1000,
        // -1000, -955). The camera is 12 units along x and 10 along z from the row.
        Vector3 world = -new Vector3(1000, 1000, 1005);
        GarageMenu garage = Root<GarageMenu>("GarageMenu");
        garage.ButtonBack = Button(garage.transform, "Back", -7, 4);
        garage.CamTransform = Child(garage.transform, "GarageCamera", world.x + 12, world.y + 2, world.z + 60).transform;
        // A yaw of 270 points the camera along -x, back toward the row, which is turned by -90,
        // the same heading.
        garage.CamTransform.rotation = Quaternion.Euler(0, 270, 0);
        garage.CarTransformsRoot = Child(garage.transform, "CarSlots", world.x, world.y, world.z + 50).transform;
        garage.CarTransformsRoot.rotation = Quaternion.Euler(0, -90, 0);
        garage.CameraEnterSpeed = 3;
        // Cars in the row are spaced 10 units apart.
        garage.CarSpacing = 10;

        CarStatsDisplay display = Root<CarStatsDisplay>("CarStatsDisplay");
        display.TextCarName = Text(display.transform, "CarName", 0, 1.2f);
        string[] bars = { "Handling", "Speed", "Attack", "Armor" };
        SegmentedBar[] segmented = new SegmentedBar[bars.Length];
        for (int i = 0; i < bars.Length; i++)
        {
            // The bars sit at y 0.6, 0.2, -0.2 and -0.6, each with five segment icons 0.3 apart.
            // SegmentedBar shows the first Segments children, so a rating of 3 lights three of
            // five.
            segmented[i] = Child(display.transform, bars[i], 0, 0.6f - i * 0.4f).AddComponent<SegmentedBar>();
            for (int s = 0; s < 5; s++)
                Icon(segmented[i].transform, "Segment" + s, s * 0.3f, 0);
        }
        display.BarHandling = segmented[0];
        display.BarSpeed = segmented[1];
        display.BarAttack = segmented[2];
        display.BarArmor = segmented[3];
        // The three buttons share one position and size.
        display.ButtonSelect = Gui<Button>(display.transform, "Select", 0, -1.3f, 1.6f, 0.6f);
        display.ButtonSelected = Gui<Button>(display.transform, "Selected", 0, -1.3f, 1.6f, 0.6f);
        display.ButtonLocked = Gui<Button>(display.transform, "Locked", 0, -1.3f, 1.6f, 0.6f);
        garage.CarStatsDisplayPrefab = display;
        Garage = garage;
    }

    private static HudPart MakeCarHud()
    {
        CarHudPart car = Root<CarHudPart>("CarHudPart");
        Transform root = car.transform;
        car.DebugButtonSwitchSteering = Gui<Button>(root, "DebugSwitchSteering", -8, 4.3f, 1, 0.6f);
        car.DebugButtonSwitchAccel = Gui<Button>(root, "DebugSwitchAccel", -6.8f, 4.3f, 1, 0.6f);
        car.ButtonToggleCamera = Gui<Button>(root, "ToggleCamera", 6.5f, 4.3f, 1, 0.6f);

        // Each control group has its own root at the HUD origin, so the group can be switched as
        // one object while its children keep HUD coordinates.
        car.SteeringButtonsRoot = Child(root, "SteeringButtons", 0, 0).transform;
        car.ButtonArrowLeft = Gui<Button>(car.SteeringButtonsRoot, "ArrowLeft", -7.6f, -3.6f, 1.5f, 1.5f);
        car.ButtonArrowRight = Gui<Button>(car.SteeringButtonsRoot, "ArrowRight", -5.6f, -3.6f, 1.5f, 1.5f);
        car.SteeringWheelRoot = Child(root, "SteeringWheelRoot", 0, 0).transform;
        car.SteeringWheel = Gui<SteeringWheel>(car.SteeringWheelRoot, "SteeringWheel", -6.5f, -2.8f, 3, 3);

        car.AccelPedalsRoot = Child(root, "Pedals", 0, 0).transform;
        car.ButtonPedalAccel = Gui<Button>(car.AccelPedalsRoot, "PedalAccel", 7.6f, -3.4f, 1.2f, 2);
        car.ButtonPedalReverse = Gui<Button>(car.AccelPedalsRoot, "PedalReverse", 5.9f, -3.4f, 1.2f, 2);
        car.AccelPedalsGyroRoot = Child(root, "GyroPedals", 0, 0).transform;
        // The gyro pedals take the same spots as the normal pedals.
        car.ButtonPedalAccelGyro = Gui<Button>(car.AccelPedalsGyroRoot, "GyroPedalAccel", 7.6f, -3.4f, 1.2f, 2);
        car.ButtonPedalReverseGyro = Gui<Button>(car.AccelPedalsGyroRoot, "GyroPedalReverse", 5.9f, -3.4f, 1.2f, 2);
        car.AccelSliderRoot = Child(root, "SliderRoot", 0, 0).transform;
        car.SliderAccel = Gui<AccelerationSlider>(car.AccelSliderRoot, "SliderAccel", 7.6f, -2.5f, 1, 4);

        car.TextSpeedKmh = Text(root, "SpeedKmh", -1, -4.4f);
        car.TextSpeedMph = Text(root, "SpeedMph", 1, -4.4f);
        car.TextGear = Text(root, "Gear", 0, -3.8f);
        return car;
    }

    private static HudPart MakeMessageHud()
    {
        MessageHudPart message = Root<MessageHudPart>("MessageHudPart");
        message.TextMedium = Text(message.transform, "Message", 0, 1);
        return message;
    }

    private static HudPart MakeArrowHud()
    {
        ArrowHudPart arrow = Root<ArrowHudPart>("ArrowHudPart");
        arrow.Pointer = Child(arrow.transform, "Arrow", 0, 3.6f).AddComponent<ObjectivePointer>();
        arrow.TextDistance = Text(arrow.transform, "Distance", 0, 2.9f);
        return arrow;
    }

    private static HudPart MakeDamageAndTimeHud()
    {
        DamageAndTimeHud hud = Root<DamageAndTimeHud>("DamageAndTimeHud");
        hud.TextCurrentTime = Text(hud.transform, "Time", -1.5f, 4.3f);
        hud.BarDamage = Child(hud.transform, "DamageBar", 1.5f, 4.3f).AddComponent<Bar>();
        hud.BarDamage.maxScale = new Vector2(3, 0.3f);
        // Progress starts at 0.
        hud.BarDamage.Progress = 0;
        return hud;
    }

    private static HudPart MakeMainHud()
    {
        MainHudPart main = Root<MainHudPart>("MainHudPart");
        main.buttonPause = Gui<Button>(main.transform, "Pause", 8.2f, 4.3f, 1, 0.6f);
        return main;
    }

    private static T Manager<T>(List<ManagerHandle> managers) where T : ManagerHandle
    {
        // Each manager is named after its type, and the list keeps the order of the calls below.
        T manager = Root<T>(typeof(T).Name);
        managers.Add(manager);
        return manager;
    }

    /// <summary>
    /// The core prefab with the core managers, and the ad provider that lasts with it across
    /// scenes.
    /// </summary>
    private static void MakeCore()
    {
        Core = Root<AwesomeCore>("AwesomeCore");
        List<ManagerHandle> managers = new List<ManagerHandle>();
        Manager<GameManager>(managers);
        Manager<AudioManager>(managers).soundButton = new AudioClip("Click", 0.1f);
        PoolingManager pooling = Manager<PoolingManager>(managers);
        pooling.PrefabsToPool = new List<GameObject>();
        pooling.PoolSizes = new List<int>();
        Manager<GuiManager>(managers);
        Manager<InputManager>(managers);
        Manager<AdManager>(managers);
        Manager<GarageManager>(managers).CarDatabase = CarDatabase;
        Manager<AchievementManager>(managers).AchievementDatabase = Achievements;
        Manager<CameraManager>(managers);
        // The list is handed over with GameManager first and CameraManager last.
        Core.managers = managers;
        // The ad provider is a child of the core object.
        Child(Core.transform, "AdMarvel", 0, 0).AddComponent<AdMarvel>();
    }

    /// <summary>
    /// A lane of the road through the given points, each node facing the next.
    /// </summary>
    public static Lane Lane(Road road, params Vector3[] points)
    {
        // The lane is named from the lane count before it is added, so a road's lanes are Lane0,
        // Lane1 and so on.
        Lane lane = Child(road.transform, "Lane" + road.Lanes.Count, 0, 0).AddComponent<Lane>();
        lane.Road = road;
        for (int i = 0; i < points.Length; i++)
        {
            Transform node = Child(lane.transform, "Node" + i, 0, 0).transform;
            // World position is set after parenting, so points are world points whatever the
            // road's transform is.
            node.position = points[i];
            // The last node faces along the previous segment, so at least two points are needed,
            // as Road.GetClosestFacingLane also reads nodes 0 and 1. For points (0,0,0), (0,0,50)
            // and (50,0,50), node 0 faces +z and nodes 1 and 2 face +x.
            Vector3 ahead = i < points.Length - 1 ? points[i + 1] - points[i] : points[i] - points[i - 1];
            node.rotation = Quaternion.LookRotation(ahead);
        }
        road.Lanes.Add(lane);
        return lane;
    }
}
