/*
 * Integration tests that build a small game through EngineScene.Reset, load a scene with
 * Engine.LoadLevel, and then move time forward with Engine.Step and Engine.Wait while feeding
 * touches, axes and keys. They assert on the managers, GUI components, pooling, fading, menus,
 * missions, cars and timers. Every test starts over with a Reset, because the tests share static
 * state such as EngineScene's fields and the managers' Instance properties. For the same reason
 * the assembly attribute turns off parallel test runs.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using ZalvaTor.Audio;
using ZalvaTor.Core;
using ZalvaTor.Core.Asset;
using ZalvaTor.Core.Managers;
using ZalvaTor.Core.Pooling;
using ZalvaTor.Effects;
using ZalvaTor.Gameplay.Achievement;
using ZalvaTor.Gameplay.GameMode;
using ZalvaTor.Gameplay.Mission;
using ZalvaTor.Gui;
using ZalvaTor.Gui.Components;
using ZalvaTor.Gui.Hud;
using ZalvaTor.Gui.Hud.Components;
using ZalvaTor.Gui.Hud.Parts;
using ZalvaTor.Gui.Menu;
using ZalvaTor.Input;
using ZalvaTor.Props.Vehicles.Cars;
using ZalvaTor.Props.Vehicles.Cars.AdvancedCar;
using ZalvaTor.Props.Vehicles.Cars.AdvancedCar2;
using ZalvaTor.Props.Vehicles.Cars.SimpleCar;
using ZalvaTor.Props.Vehicles.Cars.SimpleCar.Components;
using ZalvaTor.Tools.Timing;
using ZalvaTor.World;
using OpenCity.Gui.Hud.Components;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class EngineTests
{
    /// <summary>
    /// Builds one scene named Level that holds only what AddAwesomeScene makes (camera and
    /// AwesomeScene, so only the core prefab's managers). It loads that scene and runs one Step
    /// before the caller acts.
    /// </summary>
    private static void LoadPlainLevel()
    {
        EngineScene.Reset(("Level", () => EngineScene.AddAwesomeScene()));
        Engine.LoadLevel("Level");
        Engine.Step();
    }

    [Fact]
    public void ManagersAreFoundByTypeAndSubclassInitializedOnDemandAndReplacedOnSceneChange()
    {
        // Set by the scene builders when each scene loads, so the test can compare them with
        // WorldManager.Instance afterwards.
        WorldManager first = null, second = null;
        EngineScene.Reset(
            ("A", () =>
            {
                first = EngineScene.SceneManager<WorldManager>();
                // The manager's object is inactive, yet the assertions below expect Instance to
                // return it and to have set it up. The test takes a non-null Players as the sign
                // of that set-up.
                first.gameObject.SetActive(false);
                EngineScene.AddAwesomeScene(first);
            }),
            ("B", () => { second = EngineScene.SceneManager<WorldManager>(); EngineScene.AddAwesomeScene(second); }));
        Engine.LoadLevel("A");

        Assert.Same(first, WorldManager.Instance);
        Assert.NotNull(WorldManager.Instance.Players);
        // GameManager appears only in the core prefab's list in EngineScene.Reset, not in scene
        // A's managers, so this checks that core managers are reachable as well.
        Assert.NotNull(GameManager.Instance);
        // The lookup asks for the base type Manager<GuiManager>, not GuiManager. The test expects
        // it to give the same object that GuiManager.Instance gives.
        Assert.Same(GuiManager.Instance, AwesomeCore.GetManager<Manager<GuiManager>>());

        // Scene B brings a WorldManager of its own, and after the load Instance must be that one
        // rather than the one from A.
        Engine.LoadLevel("B");
        Assert.Same(second, WorldManager.Instance);
    }

    [Fact]
    public void CoreLoadsLevelsThroughTheLoadingScreenPausesAndQuits()
    {
        EngineScene.Reset(
            ("MainMenu", () => EngineScene.AddAwesomeScene()),
            ("LoadingScreen", () =>
            {
                // This scene has a camera and a loading manager but no AwesomeScene, so loading it
                // first creates no core, as the next assertion checks.
                new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
                SceneLoadingManager loading = new GameObject("SceneLoadingManager").AddComponent<SceneLoadingManager>();
                loading.progressBar = new GameObject("Bar").AddComponent<Bar>();
            }),
            ("Level", () => EngineScene.AddAwesomeScene()));
        Engine.LoadLevel("LoadingScreen");
        // Compared with == rather than Assert.Null, so the check goes through UnityEngine.Object's
        // own equality.
        Assert.True(AwesomeCore.Instance == null);
        Engine.LoadLevel("MainMenu");
        AwesomeCore core = AwesomeCore.Instance;
        core.IsPaused = true;
        Assert.Equal(0f, Time.timeScale);

        // Loading a level while paused must clear the pause.
        core.LoadLevel("Level");
        Assert.False(core.IsPaused);
        // After one frame the loading screen scene is current, so the core goes through
        // LoadingScreen before it reaches the target. The target is current only after the wait.
        Engine.Step();
        Assert.Equal("LoadingScreen", Application.loadedLevelName);
        Engine.Wait(1f);
        Assert.Equal("Level", Application.loadedLevelName);

        core.RestartLevel();
        Engine.Wait(1f);
        Assert.Equal("Level", Application.loadedLevelName);
        // A restart keeps the same core object rather than making a new one.
        Assert.Same(core, AwesomeCore.Instance);

        core.LoadMainMenu();
        Engine.Wait(1f);
        Assert.Equal("MainMenu", Application.loadedLevelName);
        // Under the values given to Engine.Reset at the start (1280, 720, 320), the core does not
        // report a tablet.
        Assert.False(core.IsTablet());

        AwesomeCore.Quit();
        Assert.True(Engine.HasQuit);

        // Resetting with (2048, 1536, 264) while keeping the old core object makes IsTablet true.
        // The test therefore expects IsTablet to read the current values at each call.
        Engine.Reset(2048, 1536, 264, null);
        Assert.True(core.IsTablet());
    }

    [Fact]
    public void AssetLibraryFindsAssetsBySectionAndNameAndMissingOnesAreNull()
    {
        EngineScene.Reset(("Level", () => EngineScene.AddAwesomeScene()));
        AssetLibrarySection section = ScriptableObject.CreateInstance<AssetLibrarySection>();
        section.name = "Sounds";
        AudioClip horn = new AudioClip("Horn", 1f);
        section.Entries.Add(new AssetLibraryEntry { Name = "Horn", Asset = horn });
        // The section is added after Reset but before the load. This works because Reset gave this
        // same AssetLibrary object to the core prefab's AssetManager.
        EngineScene.Library.Sections.Add(section);
        Engine.LoadLevel("Level");

        Assert.Same(horn, AssetManager.GetAsset<AudioClip>("Sounds", "Horn"));
        // An unknown name in a known section gives null, and so does a known name in an unknown
        // section, on the next line.
        Assert.Null(AssetManager.GetAsset("Sounds", "Siren"));
        Assert.Null(AssetManager.GetAsset("Music", "Horn"));
    }

    [Fact]
    public void PoolHandsOutReclaimsDisposesLaterOrNotAndExpands()
    {
        LoadPlainLevel();
        PoolingManager pooling = PoolingManager.Instance;
        GameObject spark = Engine.Asset(() => new GameObject("Spark"));
        // A pool of 2 Spark instances, with the third argument false; the test expects such a pool
        // not to grow.
        pooling.RegisterPrefab(spark, 2, false);

        GameObject a = pooling.GetInstance(spark), b = pooling.GetInstance(spark);
        Assert.NotSame(a, b);
        Assert.True(a.activeSelf && b.activeSelf);
        // With both instances already handed out and the pool unable to grow, a third request
        // returns a again instead of making a new object.
        Assert.Same(a, pooling.GetInstance(spark));

        pooling.Dispose(b);
        Assert.False(b.activeSelf);
        // A delayed dispose: a stays active at 0.3 s and is disabled by 0.6 s, which brackets the
        // 0.5 s delay.
        pooling.Dispose(a, 0.5f);
        Engine.Wait(0.3f);
        Assert.True(a.activeSelf);
        Engine.Wait(0.3f);
        Assert.False(a.activeSelf);

        GameObject c = pooling.GetInstance(spark);
        pooling.Dispose(c, 0.2f);
        // Two delayed disposes are queued for c, and the single StopDispose that follows must
        // cancel both, because c is still active 0.5 s later.
        pooling.Dispose(c, 0.2f);
        pooling.StopDispose(c);
        Engine.Wait(0.5f);
        Assert.True(c.activeSelf);
        pooling.Dispose(c, 0.2f);
        // An immediate dispose must also drop the 0.2 s delayed dispose queued just before it.
        // Otherwise c, handed out again on the next line, would be disabled during the 0.5 s wait.
        pooling.Dispose(c);
        Assert.Same(c, pooling.GetInstance(spark));
        Engine.Wait(0.5f);
        Assert.True(c.activeSelf);

        GameObject smoke = Engine.Asset(() => new GameObject("Smoke"));
        pooling.RegisterPrefab(smoke, 2, true);
        // Three requests from a pool of 2 registered with true give three distinct objects, so
        // that pool grows.
        HashSet<GameObject> smokes = new HashSet<GameObject> { pooling.GetInstance(smoke), pooling.GetInstance(smoke), pooling.GetInstance(smoke) };
        Assert.Equal(3, smokes.Count);
        GameObject ash = Engine.Asset(() => new GameObject("Ash"));
        pooling.RegisterPrefab(ash, 1, true);
        // Even a growing pool of 1 gives a different object on the second request while the first
        // is still out.
        Assert.NotSame(pooling.GetInstance(ash), pooling.GetInstance(ash));
    }

    [Fact]
    public void FaderFadesInOutAndPulsatesThenDoesItsFinishAction()
    {
        LoadPlainLevel();
        GameObject sign = new GameObject("Sign");
        SpriteRenderer sprite = sign.AddComponent<SpriteRenderer>();
        Fader fader = sign.AddComponent<Fader>();
        int fadedIn = 0, fadedOut = 0, pulsed = 0;
        fader.OnFadeInFinished = f => fadedIn++;
        fader.OnFadeOutFinished = f => fadedOut++;
        fader.OnPulsateFinished = f => pulsed++;

        // Disable applies only to fade-out. The fade-in below must leave the object active.
        fader.fadeOutAction = Fader.FadeOutAction.Disable;
        fader.FadeIn(1f);
        Engine.Wait(0.5f);
        // At half of a 1 s fade-in the alpha is only checked to lie between 0.3 and 0.7, not to
        // equal 0.5.
        Assert.InRange(sprite.color.a, 0.3f, 0.7f);
        Engine.Wait(0.6f);
        // Once the fade has run past its length, alpha must be exactly 1 and the finished callback
        // must have run exactly once.
        Assert.Equal(1f, sprite.color.a);
        Assert.Equal(1, fadedIn);
        Assert.True(sign.activeSelf);

        fader.FadeOut(1f);
        Engine.Wait(1.1f);
        Assert.Equal(0f, sprite.color.a);
        Assert.Equal(1, fadedOut);
        Assert.False(sign.activeSelf);

        // Reactivated because the Disable fade-out above left the object inactive.
        sign.SetActive(true);
        fader.fadeOutAction = Fader.FadeOutAction.Destroy;
        // After 2.5 s the test expects one pulse callback, alpha back at 1 and the object
        // destroyed under the Destroy action.
        fader.Pulsate(2f, 2f, false, true);
        Engine.Wait(2.5f);
        Assert.Equal(1, pulsed);
        Assert.Equal(1f, sprite.color.a);
        // Uses == null because a destroyed object's C# reference is not itself null, as in Unity;
        // only the engine's equality reports it as gone.
        Assert.True(sign == null);
    }

    /// <summary>
    /// Counts the frames in which InputManager reports a click on the named input, so a test can
    /// see how many frames the click flag lasted.
    /// </summary>
    private class ClickCounter : MonoBehaviour
    {
        public string Input;
        public int Clicks;

        private void Update()
        {
            if (InputManager.Instance.IsClicked(Input))
                Clicks++;
        }
    }

    [Fact]
    public void InputManagerGivesDownAndClickFlagsOfRegisteredButtons()
    {
        LoadPlainLevel();
        Button gas = EngineScene.AddGui<Button>("Gas", 0, 0);
        InputManager.Instance.RegisterButton("Gas", gas);
        ClickCounter counter = new GameObject("Counter").AddComponent<ClickCounter>();
        counter.Input = "Gas";

        // The touch begins over the button and is kept for two frames.
        Engine.SetTouch(TouchPhase.Began, Device.ScreenPoint(gas.collider));
        Engine.Step();
        Engine.Step();
        Assert.True(InputManager.Instance.IsDown("Gas"));
        // Two frames with the finger held give one click. IsClicked is true for one frame of the
        // press, not for every frame the finger stays down.
        Assert.Equal(1, counter.Clicks);

        Engine.SetTouch(TouchPhase.Ended, Device.ScreenPoint(gas.collider));
        Engine.Step();
        Assert.False(InputManager.Instance.IsDown("Gas"));
        // An input name that was never registered reads as not down.
        Assert.False(InputManager.Instance.IsDown("Brake"));
        // Lifting the finger adds no click here: the InputManager click comes from the press.
        Assert.Equal(1, counter.Clicks);
    }

    /// <summary>
    /// A finger that goes down at one point and lifts at another, a frame each.
    /// </summary>
    private static void PressAndLift(Vector2 down, Vector2 up)
    {
        // Lets a test put down and lift at different components to check that this gives no click.
        Engine.SetTouch(TouchPhase.Began, down);
        Engine.Step();
        Engine.SetTouch(TouchPhase.Ended, up);
        Engine.Step();
    }

    [Fact]
    public void GuiComponentClicksOnlyWhenTheTouchEndsOverIt()
    {
        LoadPlainLevel();
        Button ok = EngineScene.AddGui<Button>("Ok", 0, 0), cancel = EngineScene.AddGui<Button>("Cancel", 3, 0);
        int clicks = 0, downs = 0, ups = 0, cancelClicks = 0;
        ok.OnClicked += s => clicks++;
        ok.OnPressedDown += s => downs++;
        ok.OnPressedUp += s => ups++;
        cancel.OnClicked += s => cancelClicks++;

        // A press and release over the same button is the one case that must click.
        Engine.SetTouch(TouchPhase.Began, Device.ScreenPoint(ok.collider));
        Engine.Step();
        Assert.True(ok.IsDown);
        Engine.SetTouch(TouchPhase.Ended, Device.ScreenPoint(ok.collider));
        Engine.Step();
        Assert.False(ok.IsDown);
        Assert.Equal(1, clicks);

        // Pressing on ok and lifting over cancel raises ok's down and up events. Neither button
        // clicks, so OnPressedUp fires for the pressed component wherever the finger lifts.
        PressAndLift(Device.ScreenPoint(ok.collider), Device.ScreenPoint(cancel.collider));
        Assert.Equal(1, clicks);
        Assert.Equal(0, cancelClicks);
        Assert.Equal(2, downs);
        Assert.Equal(2, ups);

        // Starting on cancel and ending over ok gives ok no down event and no click.
        PressAndLift(Device.ScreenPoint(cancel.collider), Device.ScreenPoint(ok.collider));
        Assert.Equal(1, clicks);
        Assert.Equal(2, downs);

        Engine.SetTouch(TouchPhase.Began, Device.ScreenPoint(ok.collider));
        Engine.Step();
        // A canceled touch must release the button and free finger id 0.
        Engine.SetTouch(TouchPhase.Canceled, Device.ScreenPoint(ok.collider));
        Engine.Step();
        Assert.False(ok.IsDown);
        Assert.False(GuiManager.Instance.IsFingerIdInUse(0));
        // A Touch made with only a position still counts as hitting the GUI when it lies over a
        // collider.
        Assert.True(GuiManager.Instance.TouchHasCollision(new Touch { position = Device.ScreenPoint(ok.collider) }));
    }

    [Fact]
    public void BarsShowTheirValues()
    {
        LoadPlainLevel();
        Bar bar = EngineScene.AddGui<Bar>("Damage", 0, 0);
        bar.maxScale = new Vector2(8, 1);
        bar.Progress = 0.25f;
        // 0.25 progress of a maxScale x of 8 gives a local x scale of 8 * 0.25 = 2.
        Assert.Equal(2f, bar.transform.localScale.x);

        SegmentedBar segments = EngineScene.AddGui<SegmentedBar>("Speed", 0, 2);
        for (int i = 0; i < 5; i++)
            new GameObject("Segment" + i).transform.parent = segments.transform;
        // With five segment children and Segments = 3, children 0 to 2 stay active and child 3
        // onwards is turned off.
        segments.Segments = 3;
        Assert.True(segments.transform.GetChild(2).gameObject.activeSelf);
        Assert.False(segments.transform.GetChild(3).gameObject.activeSelf);
    }

    [Fact]
    public void SlidersAndTheSteeringWheelTurnDragsIntoInputs()
    {
        LoadPlainLevel();
        AccelerationSlider gas = EngineScene.AddGui<AccelerationSlider>("Gas", -4, 0, 1, 4);
        DecelerationSlider brake = EngineScene.AddGui<DecelerationSlider>("Brake", -6, 0, 1, 4);
        SteeringWheel wheel = EngineScene.AddGui<SteeringWheel>("Wheel", 4, 0, 3, 3);
        Engine.Step();

        // Dragging 144 pixels up from the centre must push the gas slider to full input, within 3
        // decimal places.
        Drag(gas, new Vector2(0, 144));
        Assert.Equal(1f, gas.Input, 3);
        // Setting the pointer position to 0.5 must place the pointer at the vertical middle of the
        // slider's Bounds.
        gas.PointerPosition = 0.5f;
        Assert.Equal(gas.Bounds.center.y, gas.pointer.transform.position.y, 4);
        Engine.SetTouch(TouchPhase.Ended, Device.ScreenPoint(gas.collider));
        // After the finger lifts, the gas input must return to 0 within 2 s.
        Engine.Wait(2f);
        Assert.Equal(0f, gas.Input);

        Drag(brake, new Vector2(0, 144));
        // The same upward drag on the deceleration slider gives -1 rather than +1.
        Assert.Equal(-1f, brake.Input, 3);
        Engine.SetTouch(TouchPhase.Ended, Device.ScreenPoint(brake.collider));
        Engine.Step();

        Vector2 centre = Device.ScreenPoint(wheel.collider);
        // The finger starts 100 pixels to the right of the wheel's centre. It then moves to
        // (70.71, -70.71) from the centre, about 100·cos 45°, so it stays at the same radius after
        // a 45-degree turn. The test expects this to read as a steering angle of 0.5.
        Engine.SetTouch(TouchPhase.Began, centre + new Vector2(100, 0));
        Engine.Step();
        Engine.SetTouch(TouchPhase.Moved, centre + new Vector2(70.71f, -70.71f));
        Engine.Step();
        Assert.Equal(0.5f, wheel.SteeringAngle, 2);
    }

    /// <summary>
    /// A finger that goes down on the component's centre and moves by the given pixels.
    /// </summary>
    private static void Drag(GuiComponent component, Vector2 by)
    {
        Vector2 centre = Device.ScreenPoint(component.collider);
        Engine.SetTouch(TouchPhase.Began, centre);
        Engine.Step();
        Engine.SetTouch(TouchPhase.Moved, centre + by);
        Engine.Step();
    }

    /// <summary>
    /// Builds a menu prefab with one Button child per name, each with a BoxCollider. Each Button is
    /// assigned by reflection to T's public field of exactly that name. A name that is not a public
    /// field of T makes GetField return null and SetValue throw.
    /// </summary>
    private static T MenuPrefab<T>(params string[] buttons) where T : Menu
    {
        return Engine.Asset(() =>
        {
            T menu = new GameObject(typeof(T).Name).AddComponent<T>();
            foreach (string button in buttons)
            {
                GameObject go = new GameObject(button, typeof(BoxCollider));
                go.transform.parent = menu.transform;
                // childCount already includes the new child, so x runs -2, 0, 2 for the first
                // three buttons, keeping their colliders 2 units apart.
                go.transform.localPosition = new Vector3(go.transform.parent.childCount * 2 - 4, 0, 0);
                typeof(T).GetField(button).SetValue(menu, go.AddComponent<Button>());
            }
            return menu;
        });
    }

    [Fact]
    public void MenuStackOpensAndClosesMenusAndTheEngineMenusPlayPauseAndQuit()
    {
        MainMenu main = MenuPrefab<MainMenu>("buttonPlay", "buttonMoreGames");
        main.clearMenuStack = true;
        main.disableBackButton = true;
        main.cameraAnimation = new AnimationClip();
        PauseMenu pause = MenuPrefab<PauseMenu>("buttonResume", "buttonRestart", "buttonQuit");
        EngineScene.Reset(("Menus", () =>
        {
            MenuManager menus = EngineScene.SceneManager<MenuManager>();
            menus.StartingMenu = main;
            menus.PauseMenu = pause;
            menus.MenuPrefabs = new List<Menu> { main, pause };
            EngineScene.AddAwesomeScene(menus, EngineScene.SceneManager<HudManager>());
        }));
        // Sound is set off before the load, so the audio volume starts at 0.
        PlayerPrefs.SetInt("SoundEnabled", 0);
        Engine.LoadLevel("Menus");
        // Right after the load, the active menu is not the prefab object itself. After one Step it
        // must be a MainMenu instance.
        Assert.NotSame(main, MenuManager.Instance.ActiveMenu);
        Engine.Step();
        MenuManager manager = MenuManager.Instance;
        MainMenu shown = Assert.IsType<MainMenu>(manager.ActiveMenu);
        // The main menu's cameraAnimation must start playing on the main camera when the menu is
        // shown.
        Assert.True(Camera.main.animation.isPlaying);
        Assert.Equal(0f, AudioManager.Instance.Volume);

        // Opening the pause menu must hide the main menu and pause the core.
        manager.ActivatePauseMenu();
        PauseMenu paused = Assert.IsType<PauseMenu>(manager.ActiveMenu);
        Assert.False(shown.gameObject.activeSelf);
        Assert.True(AwesomeCore.Instance.IsPaused);
        Assert.Equal(0f, AudioManager.Instance.Volume);

        // Tapping Resume must bring back the same main menu instance and unpause.
        Device.Tap(Device.ScreenPoint(paused.buttonResume.collider));
        Assert.Same(shown, manager.ActiveMenu);
        Assert.True(shown.gameObject.activeSelf);
        Assert.False(AwesomeCore.Instance.IsPaused);
        Assert.Equal(1f, AudioManager.Instance.Volume);

        manager.ActivatePauseMenu();
        // Reopening the pause menu with clearMenuStack set must leave the main menu hidden. The
        // flag is then cleared before main is shown again.
        manager.ActiveMenu.clearMenuStack = true;
        manager.ActivateMenu(manager.ActiveMenu);
        Assert.False(shown.gameObject.activeSelf);
        manager.ActiveMenu.clearMenuStack = false;
        manager.ActivateMenu(shown);

        Device.Tap(Device.ScreenPoint(shown.buttonPlay.collider));
        // The Play button must request the LoadingTheCity scene.
        Assert.Equal("LoadingTheCity", AwesomeCore.PendingScene);

        // Escape on this main menu must leave the menu in place and quit the engine.
        Engine.PressKey(KeyCode.Escape);
        Engine.Step();
        Assert.Same(shown, manager.ActiveMenu);
        Assert.True(Engine.HasQuit);

        manager.DeactivateMenu();
        Assert.Null(manager.ActiveMenu);
        // After the first DeactivateMenu leaves no active menu, a second one brings the pause menu
        // from earlier back, as the test expects.
        manager.DeactivateMenu();
        Assert.IsType<PauseMenu>(manager.ActiveMenu);
    }

    [Fact]
    public void HudFindsPartsByTypeAndThePointerTurnsToItsTarget()
    {
        HudPart part = Engine.Asset(() =>
        {
            HudPart hudPart = new GameObject("ArrowPart").AddComponent<HudPart>();
            new GameObject("Pointer").AddComponent<ObjectivePointer>().transform.parent = hudPart.transform;
            return hudPart;
        });
        EngineScene.Reset(("Level", () =>
        {
            HudManager hud = EngineScene.SceneManager<HudManager>();
            hud.HudParts = new List<HudPart> { part };
            EngineScene.AddAwesomeScene(hud, EngineScene.SceneManager<WorldManager>());
        }));
        Engine.LoadLevel("Level");
        WorldManager.Instance.AddPlayer<Player>();
        HudPart shown = HudManager.GetHudPart<HudPart>();
        // The true argument includes inactive children in the search, so the pointer is found even
        // if its object is not active.
        ObjectivePointer pointer = (ObjectivePointer)shown.GetComponentsInChildren(typeof(ObjectivePointer), true)[0];
        pointer.target = new GameObject("Goal").transform;
        // The target lies along +x from the origin, so a pointer at the origin facing it has a yaw
        // near 90 degrees. The test allows 89 to 91 degrees after 2 s of turning.
        pointer.target.position = new Vector3(10, 0, 0);

        Engine.Wait(2f);
        Assert.InRange(pointer.transform.rotation.eulerAngles.y, 89f, 91f);
    }

    /// <summary>
    /// A game mode with an empty update that exposes a winning Finish call.
    /// </summary>
    private class RaceMode : GameMode
    {
        protected override void UpdateGameMode() { }
        public void Win() { Finish(true); }
    }

    /// <summary>
    /// Its condition is met once the mission with id race has been completed at least once. Unlocks
    /// counts how many times unlocking ran.
    /// </summary>
    private class FirstWin : Achievement
    {
        public int Unlocks;
        protected override bool AreConditionsMet() { return MissionManager.Instance.GetMissionCompletionCount("race") > 0; }
        protected override void OnUnlocked() { Unlocks++; }
    }

    [Fact]
    public void WinningAMissionCountsItsCompletionOnceAndUnlocksItsAchievementOnce()
    {
        RaceMode modePrefab = Engine.Asset(() => new GameObject("RaceMode").AddComponent<RaceMode>());
        modePrefab.HudPartPrefabs = new HudPart[0];
        modePrefab.MenuPrefabs = new Menu[0];
        modePrefab.SpawnPoints = new Transform[0];
        Mission race = Engine.Asset(() => new GameObject("Race").AddComponent<Mission>());
        race.ID = "race";
        race.GameMode = modePrefab;
        FirstWin firstWin = Engine.Asset(() => new GameObject("FirstWin").AddComponent<FirstWin>());
        firstWin.ID = "FIRST_WIN";
        EngineScene.Reset(("Race", () =>
        {
            MissionManager missions = EngineScene.SceneManager<MissionManager>();
            missions.MissionDatabase = ScriptableObject.CreateInstance<MissionDatabase>();
            missions.MissionDatabase.Missions.Add(race);
            EngineScene.AddAwesomeScene(EngineScene.SceneManager<WorldManager>(), EngineScene.SceneManager<HudManager>(),
                EngineScene.SceneManager<MenuManager>(), EngineScene.SceneManager<GameModeManager>(), missions);
        }));
        // Added to the shared AchievementDatabase that Reset gave to the core prefab's
        // AchievementManager.
        EngineScene.Achievements.Achievements.Add(firstWin);
        // The mission is chosen before the load, so loading Race must start the RaceMode prefab
        // named by the mission.
        MissionManager.SetMission(race, true);
        Engine.LoadLevel("Race");
        Engine.Step();

        RaceMode mode = Assert.IsType<RaceMode>(GameModeManager.Instance.GameMode);
        Assert.True(mode.HasStarted);
        Assert.False(AchievementManager.Instance.IsAchievementUnlocked(firstWin));

        mode.Win();
        // The second win must be ignored: the completion count stays at 1.
        mode.Win();
        Assert.True(mode.PlayerWon);
        Assert.Equal(1, MissionManager.Instance.GetMissionCompletionCount("race"));
        Assert.True(AchievementManager.Instance.IsAchievementUnlocked("FIRST_WIN"));
        // Checking all achievements again must not unlock FirstWin a second time, so Unlocks stays
        // at 1.
        AchievementManager.Instance.VerifyAll();
        Assert.Equal(1, firstWin.Unlocks);
    }

    [Fact]
    public void SimpleCarDrivesOnKeysSteersByTurningAndSpinsItsWheelsAndEngine()
    {
        SimpleCar prefab = Assets.Car<SimpleCar>("TAXI", "Taxi", 100, 6);
        Engine.Asset(() =>
        {
            prefab.FrictionCurve = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));
            prefab.gameObject.AddComponent<SimpleCarVisuals>();
            prefab.gameObject.AddComponent<SimpleCarAudio>().EngineClip = new AudioClip("Engine", 1);
            return prefab;
        });
        LoadPlainLevel();
        SimpleCar car = (SimpleCar)Object.Instantiate(prefab);
        Engine.SetAxis("Vertical", 1);
        Engine.Wait(0.5f);
        // Half a second of full Vertical axis must move the car more than 1 unit along +z. It must
        // also start the engine sound with a pitch above 0.8 and turn the wheels about x.
        Assert.True(car.transform.position.z > 1f);
        Assert.True(car.audio.isPlaying && car.audio.pitch > 0.8f);
        Assert.NotEqual(0f, car.WheelAnchors[0].localRotation.eulerAngles.x);

        Engine.SetAxis("Horizontal", 1);
        Engine.Wait(0.1f);
        // A short full Horizontal input must yaw the car by some amount between 1 and 90 degrees.
        Assert.InRange(car.transform.eulerAngles.y, 1f, 90f);
        Engine.SetAxis("Vertical", 0);
        Engine.SetAxis("Horizontal", 0);
    }

    [Fact]
    public void AdvancedCarShiftsUpCapsItsSpeedBrakesAndReverses()
    {
        AdvancedCar prefab = Assets.Car<AdvancedCar>("REBEL", "Rebel", 60, 6);
        LoadPlainLevel();
        AdvancedCar car = (AdvancedCar)Object.Instantiate(prefab);

        car.MotorInput = 1;
        Engine.Wait(10f);
        // After 10 s of full throttle the car must be in gear index 2. Its speed must lie between
        // 50 and 61 km/h, just above the 60 passed to Assets.Car, so the speed is capped.
        Assert.Equal(2, car.GearIndex);
        Assert.InRange(car.SpeedKmh, 50f, 61f);

        car.MotorInput = 0;
        car.BrakeInput = 1;
        Engine.Wait(0.5f);
        // Half a second of braking slows the car below 50 km/h but does not stop it.
        Assert.InRange(car.SpeedKmh, 1f, 50f);
        Engine.Wait(2f);
        car.BrakeInput = 0;
        car.MotorInput = -1;
        Engine.Wait(1f);
        // Negative motor input after braking must drive the car backwards in its ReverseGear.
        Assert.True(car.SpeedKmh < 0);
        Assert.Same(car.ReverseGear, car.Gear);

        car.MotorInput = 0;
        car.BrakeInput = 1;
        Engine.Wait(1f);
        // Braking in reverse must bring the speed to within 1 km/h of 0 without turning it
        // positive.
        Assert.InRange(car.SpeedKmh, -1f, 0f);
    }

    [Fact]
    public void AdvancedCarTakesDamageByImpactSpeedAndABrokenCarNeitherDrivesNorSteers()
    {
        AdvancedCar prefab = Assets.Car<AdvancedCar>("REBEL", "Rebel", 100, 6);
        LoadPlainLevel();
        AdvancedCar car = (AdvancedCar)Object.Instantiate(prefab);
        Assert.Equal(car.CarDamage.MaxHealth, car.CarDamage.Health);
        float damage = 0;
        car.CarDamage.OnCarDamaged += (d, at) => damage += d;

        GameObject wall = new GameObject("Wall", typeof(BoxCollider));
        // The wall is 4 units ahead, and at 20 units per second the car reaches it well within the
        // 0.1 s wait.
        wall.transform.position = new Vector3(0, 0, 4);
        car.rigidbody.velocity = new Vector3(0, 0, 20);
        Engine.Wait(0.1f);
        // Damage must equal impact speed times DamagePerImpactSpeed. The range allows the speed at
        // impact to be between 19.5 and 20.
        Assert.InRange(damage, 19.5f * car.CarDamage.DamagePerImpactSpeed, 20f * car.CarDamage.DamagePerImpactSpeed);
        Assert.Equal(car.CarDamage.MaxHealth - damage, car.CarDamage.Health, 3);

        car.rigidbody.velocity = Vector3.zero;
        car.transform.position = new Vector3(0, 0, -20);
        // With health at 0 and the car moved away from the wall, full motor and steering must
        // leave it at 0 km/h with the front wheel unturned.
        car.CarDamage.Health = 0;
        car.MotorInput = 1;
        car.SteerInput = 1;
        Engine.Wait(1f);
        Assert.Equal(0f, car.SpeedKmh);
        Assert.Equal(0f, car.WheelData[0].Rotation.y);
    }

    [Fact]
    public void BulldozerSteersByItsHinge()
    {
        Bulldozer prefab = Assets.Car<Bulldozer>("DOZER", "Dozer", 50, 5);
        // The hinge is made through Engine.Asset and parented under the prefab, so it exists as
        // part of what Object.Instantiate copies.
        prefab.Hinge = Engine.Asset(() => new GameObject("Hinge").transform);
        prefab.Hinge.parent = prefab.transform;
        LoadPlainLevel();
        Bulldozer dozer = (Bulldozer)Object.Instantiate(prefab);
        dozer.SteerInput = 1;
        Engine.Wait(1f);
        // Full steering for 1 s must turn the hinge by 40 to 45.1 degrees while wheel 0 stays
        // straight, so this vehicle steers through its hinge.
        Assert.InRange(dozer.Hinge.localRotation.eulerAngles.y, 40f, 45.1f);
        Assert.Equal(0f, dozer.WheelData[0].Rotation.y);
    }

    [Fact]
    public void AdvancedCar2GoesFromNeutralToDrivingBrakesToAStopAndThenReverses()
    {
        AdvancedCar2 prefab = Assets.Car<AdvancedCar2>("BUGGY", "Buggy", 100, 6);
        // The test drives this car only through the Vertical axis, so this component is what
        // passes that axis to the car.
        prefab.gameObject.AddComponent<DebugCarController>();
        LoadPlainLevel();
        AdvancedCar2 car = (AdvancedCar2)Object.Instantiate(prefab);
        // The car starts in gear index 0 and shifts to 1 only once throttle is applied.
        Assert.Equal(0, car.GearIndex);

        Engine.SetAxis("Vertical", 1);
        Engine.Wait(1f);
        Assert.Equal(1, car.GearIndex);
        Assert.True(car.SpeedKmh > 10);

        Engine.SetAxis("Vertical", -1);
        Engine.Wait(0.2f);
        // Reversing the axis while moving forward first keeps gear 1 and a positive speed, so the
        // car brakes.
        Assert.Equal(1, car.GearIndex);
        Assert.True(car.SpeedKmh > 0);
        Engine.Wait(3f);
        // Only after 3 more seconds does the car reach gear -1 with a negative speed, so it
        // reverses once it has stopped.
        Assert.Equal(-1, car.GearIndex);
        Assert.True(car.SpeedKmh < 0);
        Engine.SetAxis("Vertical", 0);
    }

    [Fact]
    public void TimersCountDownOrUpToTheirLimitCallBackOnceAndStop()
    {
        LoadPlainLevel();
        int reached = 0;
        Timer down = new Timer();
        down.StartCountDown(2f, () => reached++);
        Engine.Wait(1f);
        // One second into a 2 s countdown, the stamp prints as 00:01.
        Assert.Equal("00:01", down.TimeStamp.ToString());
        Engine.Wait(1.5f);
        Assert.Equal(1, reached);
        Assert.False(down.Enabled);
        // Past its end, the countdown must call back once, disable itself and hold at 0 seconds
        // rather than going negative.
        Assert.Equal(0f, down.TimeStamp.Seconds);

        Timer up = new Timer();
        up.StartCountUp(1f, null);
        Engine.Wait(2f);
        // A count-up with a 1 s limit must stop at exactly 1 after 2 s and disable itself.
        Assert.Equal(1f, up.TimeStamp.Seconds);
        Assert.False(up.Enabled);

        // 125.7 seconds is 2 minutes and 5.7 seconds, and the fraction is dropped, so the stamp
        // prints 02:05, not 02:06.
        Assert.Equal("02:05", new TimeStamp(125.7f).ToString());
        Assert.True(new TimeStamp(1).CompareTo(new TimeStamp(2)) < 0);
    }
}
