/*
 * Plays the game end to end under xunit. Each test starts the game through HostTests.Start, either
 * directly or through StartFreshRun. It then acts as a player with Device taps and Engine touches,
 * axes, keys, tilt and waits, and asserts on the active menu, the loaded level, HUD texts,
 * PlayerPrefs and what was printed or logged. Enter and Play load a mission, DriveTo and Hold
 * steer the car, WaitForResult waits for the result menu, and Run captures console output around
 * any step. Within a test, state such as PlayerPrefs, unlocked cars and the ad manager's static
 * fields carries over between restarts, and later assertions depend on it.
 */
using System;
using System.IO;
using OpenCity.Gameplay.GameModes;
using OpenCity.Gui.Menus;
using OpenCity.Gui.Menus.Garage;
using OpenCity.Gui.Menus.Garage.Components;
using OpenCity.Management;
using OpenCity.Management.Camera;
using OpenCity.Management.CarManagement;
using UnityEngine;
using Xunit;
using ZalvaTor.Audio;
using ZalvaTor.Core;
using ZalvaTor.Core.Managers;
using ZalvaTor.Core.Pooling;
using ZalvaTor.Gameplay.Achievement;
using ZalvaTor.Gameplay.GameMode;
using ZalvaTor.Gameplay.Mission;
using ZalvaTor.Gui;
using ZalvaTor.Gui.Menu;
using ZalvaTor.Input;
using ZalvaTor.Props.Vehicles.Cars.AdvancedCar;
using ZalvaTor.World;
using Object = UnityEngine.Object;

public class GameTests
{
    /// <summary>
    /// What the game printed, and what it logged, while the action ran.
    /// </summary>
    private static (string printed, string logged) Run(Action action)
    {
        // Keeps the current writers so they can be put back, because the console streams are
        // process wide and the next capture or test must not write into a stale StringWriter.
        TextWriter output = Console.Out, error = Console.Error;
        StringWriter printed = new StringWriter(), logged = new StringWriter();
        // Standard output collects what the game prints, for example ad and store messages.
        // Standard error collects what it logs.
        Console.SetOut(printed);
        Console.SetError(logged);
        // The writers are restored in finally so a failing assertion inside the action still
        // leaves the console as it was. The exception then propagates, and no capture is returned.
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(output);
            Console.SetError(error);
        }
        return (printed.ToString(), logged.ToString());
    }

    /// <summary>
    /// The menu currently shown by whichever MenuManager exists in the scene. It is null both when
    /// no MenuManager exists and when no menu is open, so tests can assert null after closing the
    /// pause menu.
    /// </summary>
    private static Menu ActiveMenu
    {
        get
        {
            MenuManager menus = Object.FindObjectOfType<MenuManager>();
            return menus != null ? menus.ActiveMenu : null;
        }
    }

    /// <summary>
    /// Checks, after one start, that every manager singleton exists, that the main menu is active,
    /// that the menu camera animation plays and that the promo strip eases in. A second start with
    /// the no-promo flag hides the strip.
    /// </summary>
    [Fact]
    public void BootMakesTheCoreShowsTheMenuPlaysTheCameraAndSlidesThePromosIn()
    {
        HostTests.Start();
        AwesomeCore core = Object.FindObjectOfType<AwesomeCore>();
        Assert.NotNull(core);
        Assert.NotNull(GameManager.Instance);
        Assert.NotNull(AudioManager.Instance);
        Assert.NotNull(PoolingManager.Instance);
        Assert.NotNull(GuiManager.Instance);
        Assert.NotNull(InputManager.Instance);
        Assert.NotNull(AdManager.Instance);
        Assert.NotNull(GarageManager.Instance);
        Assert.NotNull(AchievementManager.Instance);
        Assert.NotNull(CameraManager.Instance);
        OcMainMenu menu = Assert.IsType<OcMainMenu>(ActiveMenu);
        Assert.True(Camera.main.animation.isPlaying);
        Assert.Equal("MenuCamera", Camera.main.animation.clip.name);
        // The promo strip starts below -5.5 on the local y axis and must settle between -5.05 and
        // -5 after two seconds, so the slide-in ends near -5.
        Assert.True(menu.PromoRoot.transform.localPosition.y < -5.5f);
        Engine.Wait(2f);
        Assert.InRange(menu.PromoRoot.transform.localPosition.y, -5.05f, -5f);

        // Restarting with the flag shows the strip's game object stays inactive, rather than
        // merely sitting off screen.
        HostTests.Start("no-promo");
        // ActiveMenu is read again because the restart creates a new main menu instance.
        Assert.False(((OcMainMenu)ActiveMenu).PromoRoot.gameObject.activeSelf);
    }

    /// <summary>
    /// Walks each main menu entry and back, checks that the store buttons print their market
    /// targets, and checks that Escape backs out one level before it quits the application.
    /// </summary>
    [Fact]
    public void MainMenuOpensItsMenusPromotionsAndMoreGamesAndTheBackKeyQuits()
    {
        HostTests.Start();
        Device.Tap("QuickGame");
        Assert.IsType<QuickGameMenu>(ActiveMenu);
        Device.Tap("Back");
        Device.Tap("MyCars");
        Assert.IsType<GarageMenu>(ActiveMenu);
        Device.Tap("Back");
        Device.Tap("Missions");
        Assert.IsType<MissionSelectMenu>(ActiveMenu);
        Device.Tap("Back");
        Assert.IsType<OcMainMenu>(ActiveMenu);

        // The four taps share one capture, so the assertions below only prove each message
        // appeared somewhere in the combined output.
        string printed = Run(() =>
        {
            Device.Tap("MoreGames");
            Device.Tap("PromoHeli");
            Device.Tap("PromoDino");
            Device.Tap("PromoBus");
        }).printed;
        Assert.Contains("More games", printed);
        Assert.Contains("market://details?id=com.example.heligame", printed);
        Assert.Contains("market://details?id=com.example.dinogame", printed);
        Assert.Contains("market://details?id=com.example.busgame", printed);

        // From the quick game menu, the first Escape returns to the main menu without quitting.
        // Only a second Escape, on the main menu, sets HasQuit.
        Device.Tap("QuickGame");
        Engine.PressKey(KeyCode.Escape);
        // PressKey alone does nothing until a frame runs, so Step lets the menu read the key.
        Engine.Step();
        Assert.IsType<OcMainMenu>(ActiveMenu);
        Assert.False(Engine.HasQuit);
        Engine.PressKey(KeyCode.Escape);
        Engine.Step();
        Assert.True(Engine.HasQuit);

        // With the no-gmg flag the More Games button is absent. Escape on the main menu still
        // quits, so quitting does not depend on that button.
        HostTests.Start("no-gmg");
        Assert.Null(Device.Find("MoreGames"));
        Engine.PressKey(KeyCode.Escape);
        Engine.Step();
        Assert.True(Engine.HasQuit);
    }

    [Fact]
    public void QuickGameStartsItsThreeMissions()
    {
        // Each pair is the quick game button name and the mission ID it must select. The game
        // restarts for every pair, so one mission's state cannot leak into the next.
        foreach (var pick in new[] { ("BankRobberClassic", "BANKROBBER_CLASSIC"), ("BankRobberEasy", "BANKROBBER_EASY"), ("Destruction", "DESTRUCTION") })
        {
            HostTests.Start();
            Device.Tap("QuickGame");
            Device.Tap(pick.Item1);
            Engine.Wait(1f);
            // One second is enough for the loading screen to pass in these tests, so the city
            // level is in place.
            Assert.Equal("TheCity", Application.loadedLevelName);
            Assert.Equal(pick.Item2, MissionManager.Mission.ID);
            // The game mode that is running must be of the same type as the mission's own game
            // mode, which shows the mission's mode was the one started.
            Assert.Same(MissionManager.Mission.GameMode.GetType(), GameModeManager.Instance.GameMode.GetType());
        }
        // Only the last pick, Destruction, is still running here. Quitting it must lead back to a
        // main menu whose quick game menu still opens and closes.
        Device.Tap("Pause");
        Device.Tap("Quit");
        Engine.Wait(1f);
        Device.Tap("QuickGame");
        Device.Tap("Back");
        Assert.IsType<OcMainMenu>(ActiveMenu);
    }

    [Fact]
    public void EveryLevelChangeGoesThroughTheLoadingScreenWhoseBarFills()
    {
        HostTests.Start();
        Device.Tap("QuickGame");
        Device.Tap("Destruction");
        // Right after the tap, the loading screen is already the loaded level, before the city
        // itself loads.
        Assert.Equal("LoadingScreen", Application.loadedLevelName);
        ZalvaTor.Gui.Components.Bar bar = Object.FindObjectOfType<ZalvaTor.Gui.Components.Bar>();
        Assert.Equal(0f, bar.Progress);
        Engine.Wait(1f);
        Assert.Equal("TheCity", Application.loadedLevelName);
        // The bar object outlives the switch to the city. It is read after the wait and holds
        // 0.25, not 1.
        Assert.Equal(0.25f, bar.Progress);

        // An empty level name takes the loader back to the MainMenu level, as the assertion after
        // the wait shows.
        AwesomeCore.Instance.LoadLevel(string.Empty);
        Engine.Wait(1f);
        Assert.Equal("MainMenu", Application.loadedLevelName);
    }

    /// <summary>
    /// Opens the garage with two cars owned and checks the camera ease-in, each car's stats card,
    /// horizontal panning by swipe and selection, then reopens it without the enter animation.
    /// </summary>
    [Fact]
    public void GarageShowsEveryCarEasesInPansWithinItsLimitsAndSelects()
    {
        HostTests.Start();
        // Unlocking the second car first gives it a Select button to tap later, while the third
        // car stays locked.
        GarageManager.Instance.SetCarUnlocked("VIPER_002", true);
        Device.Tap("MyCars");
        GarageMenu garage = Assert.IsType<GarageMenu>(ActiveMenu);
        // After three seconds the eased camera must sit within 0.1 units of the garage's camera
        // anchor.
        Engine.Wait(3f);
        Assert.True(Vector3.Distance(Camera.main.transform.position, garage.CamTransform.position) < 0.1f);

        // Cards come back in hierarchy order. Passing false leaves out inactive children, so only
        // cards that are shown are counted.
        Component[] displays = garage.GetComponentsInChildren(typeof(CarStatsDisplay), false);
        Assert.Equal(new[] { "Rebel", "Viper", "Bulldozer" }, Array.ConvertAll(displays, d => ((CarStatsDisplay)d).TextCarName.text));
        CarStatsDisplay rebel = (CarStatsDisplay)displays[0], viper = (CarStatsDisplay)displays[1], dozer = (CarStatsDisplay)displays[2];
        Assert.Equal(3, rebel.BarSpeed.Segments);
        // A speed bar of 3 segments leaves its fourth segment child inactive, so the count and the
        // visible segments agree.
        Assert.False(rebel.BarSpeed.transform.GetChild(3).gameObject.activeSelf);
        Assert.True(rebel.ButtonSelected.gameObject.activeSelf);
        Assert.True(dozer.ButtonLocked.gameObject.activeSelf);
        Assert.False(dozer.ButtonSelect.gameObject.activeSelf);

        float startZ = Camera.main.transform.position.z;
        // The swipe starts at x 900 and moves left in steps of 100 down to x 100, one frame each,
        // then ends at x 0. That is eight Moved frames over 900 pixels of drag.
        Engine.SetTouch(TouchPhase.Began, new Vector2(900, 200));
        Engine.Step();
        for (int x = 800; x > 0; x -= 100)
        {
            Engine.SetTouch(TouchPhase.Moved, new Vector2(x, 200));
            Engine.Step();
        }
        Engine.SetTouch(TouchPhase.Ended, new Vector2(0, 200));
        Engine.Step();
        float pannedZ = Camera.main.transform.position.z;
        // Dragging left must move the camera 5 to 8 units forward on z. The third car's anchor
        // then lands slightly right of the view centre, between 0.5 and 0.7 of the viewport width.
        Assert.InRange(pannedZ - startZ, 5f, 8f);
        Assert.InRange(Camera.main.WorldToViewportPoint(garage.CarTransformsRoot.GetChild(2).position).x, 0.5f, 0.7f);

        Assert.True(viper.ButtonSelect.gameObject.activeSelf);
        // The button is tapped at the screen point of its collider, because the card's buttons are
        // reached through the display rather than by name.
        Device.Tap(Device.ScreenPoint(viper.ButtonSelect.collider));
        // The selected car's ID is stored in PlayerPrefs at once, which is how the selection
        // outlives the menu.
        Assert.Equal("VIPER_002", PlayerPrefs.GetString("GARAGE_SELECTEDCAR"));
        Assert.True(viper.ButtonSelected.gameObject.activeSelf);
        // Selecting one car turns the previously selected car's button back into Select.
        Assert.True(rebel.ButtonSelect.gameObject.activeSelf);

        Device.Tap("Back");
        Assert.IsType<OcMainMenu>(ActiveMenu);
        // With the enter animation off, reopening places the camera exactly on the anchor after
        // half a second, with no easing left.
        garage.UseEnterAnimation = false;
        Device.Tap("MyCars");
        Engine.Wait(0.5f);
        Assert.Equal(garage.CamTransform.position, Camera.main.transform.position);
    }

    /// <summary>
    /// Starts the bank robber mission of that quick game button and drives it to the finish.
    /// </summary>
    private static void WinBankRobber(string button)
    {
        Device.Tap("QuickGame");
        Device.Tap(button);
        Engine.Wait(1f);
        Engine.SetAxis("Vertical", 1);
        Engine.Wait(16f);
        Engine.SetAxis("Vertical", 0);
        Engine.Wait(5f);
    }

    [Fact]
    public void TheFirstCarIsOwnedLockedCarsAreDimmedAndWinningTheirMissionsUnlocksThem()
    {
        HostTests.Start();
        GarageManager garage = GarageManager.Instance;
        Assert.True(garage.IsCarUnlocked("REBEL_001"));
        Assert.False(garage.IsCarUnlocked("VIPER_002"));
        Assert.Equal("REBEL_001", garage.GetSelectedCarID());
        // The first active unlock indicator under the main menu is taken, which this test treats
        // as the Viper's.
        CarUnlockIndicator icon = ActiveMenu.GetComponentsInChildren(typeof(CarUnlockIndicator), false)[0] as CarUnlockIndicator;
        Assert.True(icon.SpriteUnlock.enabled);
        // A locked car's icon is tinted dark, with its red channel around 0.26. After unlocking,
        // the red channel is 1.
        Assert.InRange(icon.SpriteCar.color.r, 0.25f, 0.27f);

        WinBankRobber("BankRobberEasy");
        Device.Tap("MainMenu");
        Engine.Wait(1f);
        // Winning the easy variant is not enough, so the unlock belongs to the classic mission
        // only.
        Assert.False(garage.IsCarUnlocked("VIPER_002"));
        WinBankRobber("BankRobberClassic");
        Assert.True(garage.IsCarUnlocked("VIPER_002"));
        // Unlocking also makes the new car the selected one, without a visit to the garage.
        Assert.Equal("VIPER_002", garage.GetSelectedCarID());

        Device.Tap("MainMenu");
        Engine.Wait(1f);
        // The indicator is looked up again because returning to the main menu builds a new menu
        // instance.
        icon = ActiveMenu.GetComponentsInChildren(typeof(CarUnlockIndicator), false)[0] as CarUnlockIndicator;
        Assert.False(icon.SpriteUnlock.enabled);
        Assert.Equal(1f, icon.SpriteCar.color.r);
    }

    /// <summary>
    /// A mission slot opens only after the mission before it is registered as completed, and a
    /// locked slot ignores taps. An opened slot loads the city with that mission set.
    /// </summary>
    [Fact]
    public void MissionSlotsOpenWhenTheMissionBeforeIsCompletedAndStartTheirMission()
    {
        HostTests.Start();
        Device.Tap("Missions");
        Assert.False(Device.Find("SlotBANKROBBER_EASY").transform.Find("Lock").gameObject.activeSelf);
        Assert.True(Device.Find("SlotBANKROBBER_CLASSIC").transform.Find("Lock").gameObject.activeSelf);
        // The tap on a locked slot is followed by a wait, so that a level load, had one started,
        // would have had time to show.
        Device.Tap("SlotBANKROBBER_CLASSIC");
        Engine.Wait(1f);
        Assert.IsType<MissionSelectMenu>(ActiveMenu);

        // Completion is registered directly rather than by playing the mission, which keeps the
        // test short.
        MissionManager.SetMission(Assets.BankRobberEasy, true);
        MissionManager.Instance.RegisterMissionCompletion(Assets.BankRobberEasy);
        // Leaving and reopening the menu rebuilds the slots, and that rebuild is where the new
        // lock state shows.
        Device.Tap("Back");
        Device.Tap("Missions");
        Assert.False(Device.Find("SlotBANKROBBER_CLASSIC").transform.Find("Lock").gameObject.activeSelf);
        Device.Tap("SlotBANKROBBER_CLASSIC");
        Engine.Wait(1f);
        Assert.Equal("TheCity", Application.loadedLevelName);
        // The exact asset instance must be the current mission, not just a mission with the same
        // ID.
        Assert.Same(Assets.BankRobberClassic, MissionManager.Mission);
    }

    /// <summary>
    /// Starts the quick game mission of that button and steps until the city is in.
    /// </summary>
    private static void Enter(string button)
    {
        Device.Tap("QuickGame");
        Device.Tap(button);
        // Steps without a frame limit, so a mission that never reaches the city level would hang
        // the test instead of failing it.
        while (Application.loadedLevelName != "TheCity")
            Engine.Step();
    }

    /// <summary>
    /// Opens the mission's slot, as a player does once the mission before it is completed, and
    /// steps until the city is in.
    /// </summary>
    private static void Play(Mission mission, Mission before)
    {
        // SetMission comes before RegisterMissionCompletion because the completion is registered
        // for the mission passed in, as the mission slot test also does.
        MissionManager.SetMission(before, true);
        MissionManager.Instance.RegisterMissionCompletion(before);
        Device.Tap("Missions");
        // Slot objects are named "Slot" followed by the mission ID, for example
        // SlotBANKROBBER_CLASSIC.
        Device.Tap("Slot" + mission.ID);
        while (Application.loadedLevelName != "TheCity")
            Engine.Step();
    }

    /// <summary>
    /// Null until the car spawns, which is one frame after the city loads.
    /// </summary>
    private static AdvancedCar PlayerCar { get { return CarManager.Instance.Car; } }

    /// <summary>
    /// Degrees the player's car has turned right since the given heading.
    /// </summary>
    private static float Turned(float heading)
    {
        // Adding 540 keeps the dividend positive, because the raw difference lies between -360 and
        // 360, so the result falls in the range -180 to 180. For example, a heading of 350 with y
        // at 10 gives (10 - 350 + 540) % 360 - 180, which is 200 - 180 = 20 degrees right.
        return (PlayerCar.transform.eulerAngles.y - heading + 540f) % 360f - 180f;
    }

    /// <summary>
    /// Presses the named on-screen control for the given time and then releases it on the same
    /// spot.
    /// </summary>
    private static void Hold(string name, float seconds)
    {
        Engine.SetTouch(TouchPhase.Began, Device.ScreenPoint(Device.Find(name)));
        Engine.Wait(seconds);
        // The control is found again for the release. The final Step lets the game see the touch
        // end before the caller asserts.
        Engine.SetTouch(TouchPhase.Ended, Device.ScreenPoint(Device.Find(name)));
        Engine.Step();
    }

    [Fact]
    public void CityStartsTheModeLoadsTheChunksThenSpawnsTheSelectedCarThatTheCameraFollows()
    {
        HostTests.Start();
        GarageManager.Instance.SetCarUnlocked("VIPER_002", true);
        GarageManager.Instance.SetSelectedCarID("VIPER_002");
        Enter("BankRobberClassic");
        Assert.IsType<OpenCity.Gameplay.GameModes.BankRobber.BankRobberGameMode>(GameModeManager.Instance.GameMode);
        Assert.NotNull(ZalvaTor.Gui.Hud.HudManager.GetHudPart<OpenCity.Gameplay.GameModes.BankRobber.BankRobberHudPart>());
        Assert.NotNull(MenuManager.Instance.GetMenu<OpenCity.Gameplay.GameModes.BankRobber.BankRobberResultMenu>());
        // Twelve chunk children must be loaded under the streaming manager before any car exists.
        Assert.Equal(12, OpenCity.World.Streaming.ChunkStreamingManager.Instance.transform.childCount);
        Assert.Null(PlayerCar);
        Assert.False(ZalvaTor.Gui.Hud.HudManager.Instance.HudTransform.gameObject.activeSelf);

        Engine.Step();
        Assert.Equal("VIPER_002", PlayerCar.ID);
        Assert.Same(PlayerCar, WorldManager.Instance.MainPlayer.Controllable);
        Assert.True(ZalvaTor.Gui.Hud.HudManager.Instance.HudTransform.gameObject.activeSelf);
        Assert.Equal(CameraType.ThirdPerson, CarManager.Instance.CarCameraType);

        Engine.SetAxis("Vertical", 1);
        Engine.Wait(5f);
        Engine.SetAxis("Vertical", 0);
        Transform camera = Camera.main.transform;
        // After five seconds of throttle, the following camera must trail the car by 3 to 6 units
        // on z.
        Assert.InRange(PlayerCar.transform.position.z - camera.position.z, 3f, 6f);
        // The field of view widens beyond 60 at speed.
        Assert.True(Camera.main.fieldOfView > 60f);

        // Clearing the controllable must hold, with nothing putting the car back.
        WorldManager.Instance.MainPlayer.Controllable = null;
        Assert.Null(WorldManager.Instance.MainPlayer.Controllable);
    }

    /// <summary>
    /// Drives with each control layout in turn: pedals and arrows, then the slider and steering
    /// wheel, then the tilt controls. The speed and gear texts must track the car. An upside-down
    /// car must right itself.
    /// </summary>
    [Fact]
    public void PedalsArrowsSliderWheelAndTiltDriveTheCarWhoseSpeedAndGearTheHudShows()
    {
        HostTests.Start();
        // Retrieval is played because the test needs open road to drive on. It is opened by
        // completing Survival first.
        Play(Assets.Retrieval, Assets.Survival);
        Engine.Step();
        OpenCity.Gui.Hud.Parts.CarHudPart hud = ZalvaTor.Gui.Hud.HudManager.GetHudPart<OpenCity.Gui.Hud.Parts.CarHudPart>();

        Hold("PedalAccel", 4f);
        Assert.True(PlayerCar.SpeedKmh > 60);
        // The HUD rounds the speed to the nearest whole number, so 63.6 km/h shows as "64 km/h".
        Assert.Equal(Mathf.RoundToInt(PlayerCar.SpeedKmh) + " km/h", hud.TextSpeedKmh.text);
        Assert.Equal(Mathf.RoundToInt(PlayerCar.SpeedMph) + " mph", hud.TextSpeedMph.text);
        Assert.True(PlayerCar.GearIndex > 0);
        // The gear is shown one-based. A GearIndex of 2 reads "3", and a negative speed reads "R".
        Assert.Equal((PlayerCar.GearIndex + 1).ToString(), hud.TextGear.text);
        Hold("ArrowRight", 0.5f);
        // Half a second on the right arrow must turn the car 3 to 30 degrees from its starting
        // heading, which the test treats as 0.
        Assert.InRange(PlayerCar.transform.eulerAngles.y, 3f, 30f);
        Hold("ArrowLeft", 0.3f);
        Hold("PedalReverse", 5f);
        Assert.True(PlayerCar.SpeedKmh < 0);
        Assert.Equal("R", hud.TextGear.text);

        // The control layout can only be changed from the pause menu, so each switch is a Pause,
        // layout and Resume sequence.
        Device.Tap("Pause");
        Device.Tap("InputWheel");
        Device.Tap("Resume");
        Vector2 slider = Device.ScreenPoint(Device.Find("SliderAccel"));
        Engine.SetTouch(TouchPhase.Began, slider);
        Engine.Step();
        // Dragging the slider 140 pixels along y from where it was grabbed and holding it there
        // for three seconds works as throttle.
        Engine.SetTouch(TouchPhase.Moved, slider + new Vector2(0, 140));
        Engine.Wait(3f);
        Engine.SetTouch(TouchPhase.Ended, slider);
        Engine.Step();
        Assert.True(PlayerCar.SpeedKmh > 20);
        float heading = PlayerCar.transform.eulerAngles.y;
        Vector2 wheel = Device.ScreenPoint(Device.Find("SteeringWheel"));
        // The touch starts 100 pixels above the wheel centre and moves to 100 pixels right of it,
        // a quarter turn clockwise, which must steer right by 5 to 120 degrees.
        Engine.SetTouch(TouchPhase.Began, wheel + new Vector2(0, 100));
        Engine.Step();
        Engine.SetTouch(TouchPhase.Moved, wheel + new Vector2(100, 0));
        Engine.Wait(0.3f);
        Engine.SetTouch(TouchPhase.Ended, wheel);
        Engine.Step();
        Assert.InRange(Turned(heading), 5f, 120f);

        Device.Tap("Pause");
        Device.Tap("InputGyro");
        Device.Tap("Resume");
        heading = PlayerCar.transform.eulerAngles.y;
        // A tilt of -0.5 on x must steer the other way, to the left, by 5 to 120 degrees.
        Engine.SetTilt(new Vector3(-0.5f, 0, 0));
        Engine.Wait(0.3f);
        Engine.SetTilt(Vector3.zero);
        Assert.InRange(Turned(heading), -120f, -5f);
        Hold("GyroPedalAccel", 1f);

        // Velocity is zeroed and the car is rolled 180 degrees onto its roof. Within 2.5 seconds
        // its roll must be back within one degree of upright.
        PlayerCar.rigidbody.velocity = Vector3.zero;
        PlayerCar.transform.rotation = Quaternion.Euler(0, 0, 180);
        Engine.Wait(2.5f);
        Assert.InRange(PlayerCar.transform.eulerAngles.z, 0f, 1f);
    }

    [Fact]
    public void TheCameraButtonSwitchesBetweenHoodViewAndThirdPersonView()
    {
        HostTests.Start();
        Enter("BankRobberClassic");
        Engine.Step();
        Device.Tap("ToggleCamera");
        Assert.Equal(CameraType.FirstPerson, CarManager.Instance.CarCameraType);
        // The hood camera is applied on the next frame, so the position is compared only after a
        // Step.
        Engine.Step();
        Assert.Equal(PlayerCar.CarVisuals.HoodCameraTransform.position, Camera.main.transform.position);

        Device.Tap("ToggleCamera");
        // The second tap switches the type to Default, not ThirdPerson. The trailing distance
        // check after one second shows it behaves as the follow view.
        Assert.Equal(CameraType.Default, CarManager.Instance.CarCameraType);
        Engine.Wait(1f);
        Assert.InRange(PlayerCar.transform.position.z - Camera.main.transform.position.z, 3f, 6f);
    }

    [Fact]
    public void ThePauseMenuSetsTheControlsWhichAreStoredAndShown()
    {
        HostTests.Start();
        Enter("BankRobberClassic");
        Engine.Step();
        Device.Tap("Pause");
        OcPauseMenu pause = Assert.IsType<OcPauseMenu>(ActiveMenu);
        // The sprite fields are compared by reference, so the indicator must show the very sprite
        // asset, not a copy.
        Assert.Same(pause.spriteStatusEnabled, pause.indicatorArrows.sprite);

        Device.Tap("InputWheel");
        Assert.Equal("WheelSlider", PlayerPrefs.GetString("HudControlSetup"));
        Assert.Same(pause.spriteStatusEnabled, pause.indicatorSteeringWheel.sprite);
        Assert.Same(pause.spriteStatusDisabled, pause.indicatorArrows.sprite);
        Device.Tap("InputGyro");
        Assert.Equal("GyroPedals", PlayerPrefs.GetString("HudControlSetup"));
        Device.Tap("Resume");
        Assert.NotNull(Device.Find("GyroPedalAccel"));
        Assert.Null(Device.Find("ArrowLeft"));
        Assert.Null(Device.Find("SteeringWheel"));

        Device.Tap("Pause");
        Device.Tap("InputArrows");
        // A layout chosen before Restart must also apply in the reloaded city.
        Device.Tap("Restart");
        Engine.Wait(1f);
        Assert.NotNull(Device.Find("ArrowLeft"));
        Assert.NotNull(Device.Find("PedalAccel"));
    }

    [Fact]
    public void PausingStopsTheGameAndMutesItThenResumesRestartsQuitsAndStoresSound()
    {
        HostTests.Start();
        Enter("BankRobberClassic");
        Engine.SetAxis("Vertical", 1);
        Engine.Wait(1f);
        Device.Tap("Pause");
        Assert.IsType<OcPauseMenu>(ActiveMenu);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(0f, AudioListener.volume);
        Vector3 at = PlayerCar.transform.position;
        // Waiting a second while paused must leave the car's position exactly unchanged, so
        // physics does not advance at time scale 0.
        Engine.Wait(1f);
        Assert.Equal(at, PlayerCar.transform.position);

        Device.Tap("Resume");
        Assert.Null(ActiveMenu);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(1f, AudioListener.volume);
        Engine.Wait(0.5f);
        Assert.NotEqual(at, PlayerCar.transform.position);
        Engine.SetAxis("Vertical", 0);

        Engine.PressKey(KeyCode.Escape);
        Engine.Step();
        Assert.IsType<OcPauseMenu>(ActiveMenu);
        // Sound is turned off here, so after resuming, the volume stays 0 even though the pause
        // menu no longer mutes.
        Device.Tap("Sound");
        Assert.Equal(0, PlayerPrefs.GetInt("SoundEnabled"));
        Engine.PressKey(KeyCode.Escape);
        Engine.Step();
        Assert.Null(ActiveMenu);
        Assert.Equal(0f, AudioListener.volume);

        Device.Tap("Pause");
        string printed = Run(() =>
        {
            Device.Tap("Restart");
            Engine.Wait(1f);
        }).printed;
        Assert.Equal("TheCity", Application.loadedLevelName);
        // Restart goes through an interstitial ad, and time scale is back to 1 in the reloaded
        // city.
        Assert.Contains("Ad: an interstitial", printed);
        Assert.Equal(1f, Time.timeScale);

        Device.Tap("Pause");
        Device.Tap("Quit");
        Engine.Wait(1f);
        Assert.Equal("MainMenu", Application.loadedLevelName);
        // The stored sound setting keeps the main menu muted too.
        Assert.Equal(0f, AudioListener.volume);
    }

    /// <summary>
    /// Cast to OcGameMode so tests can read HasFinished and PlayerWon. This fails with an exception
    /// if the running mode is of another type.
    /// </summary>
    private static OcGameMode Mode { get { return (OcGameMode)GameModeManager.Instance.GameMode; } }

    /// <summary>
    /// Drives with the keyboard axes toward the point until the car is within the given distance
    /// of it, the mission ends or the given condition holds, coasting while it turns sharply.
    /// </summary>
    private static void DriveTo(Vector3 point, float within, Func<bool> until = null)
    {
        // Capped at 5000 frames. The loop also stops when the mission finishes or the given
        // condition becomes true, which lets callers end the drive on a collision.
        for (int frame = 0; frame < 5000 && !Mode.HasFinished && (until == null || !until()); frame++)
        {
            Vector3 to = point - PlayerCar.transform.position;
            // Height is ignored so that a target above or below the car still counts as reached by
            // horizontal distance.
            to.y = 0;
            if (to.magnitude < within)
                break;
            // Turned gives how far the car is turned right of the target bearing, so the negation
            // is how far it must still turn right. Example: heading 0 and the target at relative
            // (10, 0, 10) give a bearing of 45, Turned(45) = -45, so turn = 45.
            float turn = -Turned(Mathf.Atan2(to.x, to.z) * Mathf.Rad2Deg);
            // A dead band of 3 degrees stops the steering from flipping side every frame when
            // nearly on course.
            Engine.SetAxis("Horizontal", turn > 3 ? 1 : turn < -3 ? -1 : 0);
            // Throttle is cut while the target is more than 45 degrees off the nose, so the car
            // turns in a tighter arc instead of overshooting.
            Engine.SetAxis("Vertical", Mathf.Abs(turn) > 45 ? 0 : 1);
            Engine.Step();
        }
        // Both axes are reset on every exit path, so the next step starts with no input held.
        Engine.SetAxis("Horizontal", 0);
        Engine.SetAxis("Vertical", 0);
    }

    /// <summary>
    /// Steps until the mission has ended and its result menu is up.
    /// </summary>
    private static void WaitForResult()
    {
        // Result menus are matched by the suffix of their type name, so one loop serves the
        // mission result menus used here, whose names all end in ResultMenu. The loop is capped at
        // 20000 frames, and GameOverMenu, which shows first, does not match.
        for (int frame = 0; frame < 20000 && (ActiveMenu == null || !ActiveMenu.GetType().Name.EndsWith("ResultMenu")); frame++)
            Engine.Step();
    }

    [Fact]
    public void BankRobberPointsTheWaySendsPoliceWinsAtTheFinishKeepsTheLowestTimeAndLosesByArrest()
    {
        HostTests.Start();
        Enter("BankRobberClassic");
        Engine.Step();
        OpenCity.Gui.Hud.Parts.ArrowHudPart arrow = ZalvaTor.Gui.Hud.HudManager.GetHudPart<OpenCity.Gui.Hud.Parts.ArrowHudPart>();
        // Before driving, the arrow targets the point at z 100. Once the car has moved on, it
        // targets z 200, so the waypoints advance in order.
        Assert.Equal(new Vector3(0, 0, 100), arrow.Pointer.target.position);
        Assert.Equal("280m", arrow.TextDistance.text);
        Engine.SetAxis("Vertical", 1);
        Engine.Wait(6f);
        // The first active cop under the traffic manager must be chasing the player's car
        // transform.
        CopCarAI cop = (CopCarAI)OpenCity.World.Traffic.TrafficManager.Instance.GetComponentsInChildren(typeof(CopCarAI), false)[0];
        Assert.Same(PlayerCar.transform, cop.Target);
        Assert.Equal(new Vector3(0, 0, 200), arrow.Pointer.target.position);
        WaitForResult();
        Engine.SetAxis("Vertical", 0);
        Assert.True(Mode.PlayerWon);
        float best = PlayerPrefs.GetFloat("BankRobberMediumDifficultyBest");
        // The first win stores its time, 10 to 20 seconds, under the medium difficulty key.
        Assert.InRange(best, 10f, 20f);

        Device.Tap("Replay");
        // Waiting 4 seconds before driving makes this run slower. The best time must stay the same
        // while the last time exceeds it by more than 2 seconds.
        Engine.Wait(4f);
        Engine.SetAxis("Vertical", 1);
        WaitForResult();
        Engine.SetAxis("Vertical", 0);
        Assert.True(Mode.PlayerWon);
        Assert.Equal(best, PlayerPrefs.GetFloat("BankRobberMediumDifficultyBest"));
        Assert.True(PlayerPrefs.GetFloat("BankRobberMediumDifficultyLast") > best + 2);
        // Only the medium difficulty keys are written, because this mission is not the low
        // difficulty one.
        Assert.False(PlayerPrefs.HasKey("BankRobberLowDifficultyBest"));

        Device.Tap("Replay");
        Engine.Wait(1f);
        Engine.SetAxis("Vertical", 1);
        Engine.SetAxis("Horizontal", 1);
        Engine.Wait(1.5f);
        Engine.SetAxis("Horizontal", 0);
        // Turns off course and then reverses until nearly stopped at under 0.5 km/h, so the police
        // can catch a standing car.
        Engine.SetAxis("Vertical", -1);
        while (PlayerCar.SpeedKmh > 0.5f)
            Engine.Step();
        Engine.SetAxis("Vertical", 0);
        WaitForResult();
        Assert.False(Mode.PlayerWon);
        // The loss is an arrest, not a wreck. The car is intact and the result title says so.
        Assert.False(PlayerCar.CarDamage.IsCarBroken);
        Assert.Equal("You were arrested!", ((OpenCity.Gameplay.GameModes.BankRobber.BankRobberResultMenu)ActiveMenu).textTitle.text);
    }

    [Fact]
    public void DestructionScoresHitsBySizeBanksCombosAndEndsAfterThreeMinutesWonOrLost()
    {
        HostTests.Start();
        // The mode's start must log nothing containing "Exception" while the city loads and the
        // first frame runs.
        Assert.DoesNotContain("Exception", Run(() =>
        {
            Enter("Destruction");
            Engine.Step();
        }).logged);
        var hud = ZalvaTor.Gui.Hud.HudManager.GetHudPart<OpenCity.Gameplay.GameModes.Destruction.DestructionHudPart>();
        var destruction = (OpenCity.Gameplay.GameModes.Destruction.DestructionGameMode)Mode;
        Assert.Equal("Score: 0/200", hud.TextScore.text);
        Assert.Equal("High score: 0", hud.TextHighScore.text);
        Assert.False(hud.TextScoreBuffer.gameObject.activeSelf);
        Assert.Equal("03:00", ZalvaTor.Gui.Hud.HudManager.GetHudPart<OpenCity.Gui.Hud.Parts.DamageAndTimeHud>().TextCurrentTime.text);

        Engine.SetAxis("Vertical", 1);
        Engine.Wait(4f);
        Assert.Equal(0, destruction.Score);
        // While hits keep coming, the score stays 0 and the buffer shows one of these pending
        // amounts, with a multiplier from x1.10 to x1.50.
        Assert.Matches(@"^(104|156|208|260) x1\.[1-5]0$", hud.TextScoreBuffer.text);
        Engine.SetAxis("Vertical", 0);
        // After the throttle is released, the buffer is banked some frames later. The wait stops
        // at the first nonzero score or after 1000 frames.
        for (int frame = 0; frame < 1000 && destruction.Score == 0; frame++)
            Engine.Step();
        // One banked combo lands between 200 and 500, which is enough to pass the target of 200
        // shown in the HUD.
        Assert.InRange(destruction.Score, 200, 500);
        Assert.False(hud.TextScoreBuffer.gameObject.activeSelf);
        Assert.Equal("Score: " + destruction.Score + "/200", hud.TextScore.text);
        WaitForResult();
        Assert.True(destruction.PlayerWon);
        Assert.Equal("Mission completed!", ((OpenCity.Gameplay.GameModes.Destruction.DestructionResultMenu)ActiveMenu).textTitle.text);
        int best = destruction.Score;
        // The winning score is stored as the medium difficulty best.
        Assert.Equal(best, PlayerPrefs.GetInt("DestructionMediumDifficultyBest"));

        // With no police to ram it, a car standing still scores nothing and loses on time.
        ((OpenCity.Gameplay.GameModes.Destruction.DestructionGameMode)Assets.Destruction.GameMode).PoliceSpawnJob = null;
        // Replay creates a new mode and HUD part, so both references are fetched again after the
        // reload.
        Device.Tap("Replay");
        Engine.Wait(1f);
        destruction = (OpenCity.Gameplay.GameModes.Destruction.DestructionGameMode)Mode;
        hud = ZalvaTor.Gui.Hud.HudManager.GetHudPart<OpenCity.Gameplay.GameModes.Destruction.DestructionHudPart>();
        // The new HUD shows the stored best as its high score.
        Assert.Equal("High score: " + best, hud.TextHighScore.text);
        WaitForResult();
        Assert.False(Mode.PlayerWon);
        Assert.Equal("Time's up!\nScore: " + destruction.Score + "/200", ((OpenCity.Gameplay.GameModes.Destruction.DestructionResultMenu)ActiveMenu).textTitle.text);
    }

    [Fact]
    public void SurvivalIsWonByOutlastingTheTimerAndLostByStandingStill()
    {
        HostTests.Start();
        Play(Assets.Survival, Assets.Destruction);
        Engine.Step();
        Assert.Equal("02:00", ZalvaTor.Gui.Hud.HudManager.GetHudPart<OpenCity.Gui.Hud.Parts.DamageAndTimeHud>().TextCurrentTime.text);
        Engine.SetAxis("Vertical", 1);
        Engine.SetAxis("Horizontal", 1);
        WaitForResult();
        Engine.SetAxis("Vertical", 0);
        Engine.SetAxis("Horizontal", 0);
        Assert.True(Mode.PlayerWon);
        Assert.Equal("You survived!", ((OpenCity.Gameplay.GameModes.Survival.SurvivalResultMenu)ActiveMenu).textTitle.text);

        Device.Tap("Replay");
        // Time.time at the replay tap is the reference for measuring when the loss comes.
        float replayed = Time.time;
        Engine.Wait(14f);
        var message = ZalvaTor.Gui.Hud.HudManager.GetHudPart<OpenCity.Gui.Hud.Parts.MessageHudPart>();
        // After 14 seconds standing still, the warning is shown but the mission has not ended yet.
        Assert.StartsWith("Disqualification in", message.TextMedium.text);
        Assert.False(Mode.HasFinished);
        WaitForResult();
        Assert.False(Mode.PlayerWon);
        // The loss arrives 18 to 25 seconds after the replay, within the time Survival allows the
        // player to stand still.
        Assert.InRange(Time.time - replayed, 18f, 25f);
    }

    [Fact]
    public void RetrievalLeadsToThePickupThenToTheDropoffWithMarkersAndIsLostWhenTimeRunsOut()
    {
        HostTests.Start();
        Play(Assets.Retrieval, Assets.Survival);
        Engine.Step();
        var arrow = ZalvaTor.Gui.Hud.HudManager.GetHudPart<OpenCity.Gui.Hud.Parts.ArrowHudPart>();
        var marker = Object.FindObjectOfType<OpenCity.Gameplay.GameModes.Retrieval.RetrievalWaypoint>();
        Assert.Equal(new Vector3(0, 0, 80), marker.transform.position);
        Assert.Equal("70m", arrow.TextDistance.text);
        Assert.Equal("03:00", ZalvaTor.Gui.Hud.HudManager.GetHudPart<OpenCity.Gui.Hud.Parts.DamageAndTimeHud>().TextCurrentTime.text);
        OpenCity.Gameplay.Components.Trigger pickup = Object.FindObjectOfType<OpenCity.Gameplay.Components.Trigger>();
        Assert.Equal("Pickup(Clone)", pickup.name);

        // Getting within 15 units of the marker must switch the arrow to the pickup trigger
        // itself.
        DriveTo(new Vector3(0, 0, 80), 15);
        Assert.Same(pickup.transform, arrow.Pointer.target);
        DriveTo(pickup.transform.position, 3);
        // The pickup is destroyed on the frame after contact, hence the Step before checking.
        Engine.Step();
        // Unity's overloaded equality reports a destroyed object as null while the C# reference
        // still exists, so this uses == rather than Assert.Null.
        Assert.True(pickup == null);
        Assert.Equal("Package picked up!", ZalvaTor.Gui.Hud.HudManager.GetHudPart<OpenCity.Gui.Hud.Parts.MessageHudPart>().TextMedium.text);
        // After the pickup, a marker is found again at the same spot.
        marker = Object.FindObjectOfType<OpenCity.Gameplay.GameModes.Retrieval.RetrievalWaypoint>();
        Assert.Equal(new Vector3(0, 0, 80), marker.transform.position);

        DriveTo(new Vector3(-20, 0, 10), 3);
        WaitForResult();
        Assert.True(Mode.PlayerWon);
        Assert.Equal("Package delivered!", ((OpenCity.Gameplay.GameModes.Retrieval.RetrievalResultMenu)ActiveMenu).textTitle.text);
        float best = PlayerPrefs.GetFloat("RetrievalMediumDifficultyBest");
        // The delivery time, 60 to 170 seconds, becomes the medium difficulty best.
        Assert.InRange(best, 60f, 170f);

        Device.Tap("Replay");
        Engine.Wait(1f);
        // The replay drives a path without the pickup, so reaching the drop-off point cannot
        // deliver, and the run ends on time.
        DriveTo(new Vector3(-10, 0, 30), 5);
        DriveTo(new Vector3(-20, 0, 10), 3);
        WaitForResult();
        Assert.False(Mode.PlayerWon);
        Assert.Equal("Mission failed", ((OpenCity.Gameplay.GameModes.Retrieval.RetrievalResultMenu)ActiveMenu).textTitle.text);
        Assert.Equal(best, PlayerPrefs.GetFloat("RetrievalMediumDifficultyBest"));
    }

    [Fact]
    public void GameOverShowsTheResultAnAdThenTheResultMenuWithItsButtons()
    {
        HostTests.Start();
        Enter("BankRobberEasy");
        Engine.SetAxis("Vertical", 1);
        // The wait stops at GameOverMenu, which comes before the result menu. WaitForResult alone
        // would pass over it.
        for (int frame = 0; frame < 2000 && !(ActiveMenu is GameOverMenu); frame++)
            Engine.Step();
        Engine.SetAxis("Vertical", 0);
        Assert.Equal("You got away!", ((GameOverMenu)ActiveMenu).TextTitle.text);
        Assert.Equal(Color.green, ((GameOverMenu)ActiveMenu).TextTitle.color);
        string printed = Run(WaitForResult).printed;
        Assert.Contains("Ad: an interstitial", printed);
        var result = (OpenCity.Gameplay.GameModes.BankRobber.BankRobberResultMenu)ActiveMenu;
        // On the first run the current time is also the best, and the last-time text reads "00:00"
        // because no earlier run exists.
        Assert.Equal(result.textBest.text, result.textCurrent.text);
        Assert.Equal("00:00", result.textLast.text);
        Assert.Equal("You got away!", result.textTitle.text);

        Assert.Contains("More games", Run(() => Device.Tap("MoreGames")).printed);
        Device.Tap("NextMission");
        Assert.IsType<MissionSelectMenu>(ActiveMenu);
        Device.Tap("Back");
        // Back from mission select must return to the very same result menu instance, so the
        // result menu stays alive beneath it.
        Assert.Same(result, ActiveMenu);
        Device.Tap("MainMenu");
        Engine.Wait(1f);
        Assert.IsType<OcMainMenu>(ActiveMenu);
    }

    [Fact]
    public void MissionRulesCacheAnAdBreakHitPropsShowDamageAndLoseWithABrokenCar()
    {
        HostTests.Start();
        Assert.Contains("Caching ad...", Run(() =>
        {
            Enter("BankRobberClassic");
            Engine.Step();
        }).logged);

        // The crate is picked by its clone name and exact spawn position. A missing crate makes
        // the next line throw on null.
        GameObject crate = null;
        foreach (GameObject go in Engine.Objects)
        {
            if (go.name == "Crate(Clone)" && go.transform.position == new Vector3(-9, 0.5f, 40))
                crate = go;
        }
        // The drive ends on the first frame the car loses health, the moment of impact.
        DriveTo(crate.transform.position, 0.5f, () => PlayerCar.CarDamage.Health < PlayerCar.CarDamage.MaxHealth);
        // Right at the impact the crate still exists, because it is removed only later.
        Assert.True(crate != null);
        AudioSource hitSound = null;
        foreach (GameObject go in Engine.Objects)
        {
            // Any active source still playing the prop hit clip counts, whichever object carries
            // it.
            if (go.activeInHierarchy && go.audio != null && go.audio.clip == Assets.PropHit && go.audio.isPlaying)
                hitSound = go.audio;
        }
        Assert.NotNull(hitSound);
        Engine.Wait(1.1f);
        // By 1.1 seconds after the hit the crate is destroyed and a wood-break effect clone has
        // been spawned.
        Assert.True(crate == null);
        Assert.NotNull(GameObject.Find("WoodBreak(Clone)"));
        var damage = ZalvaTor.Gui.Hud.HudManager.GetHudPart<OpenCity.Gui.Hud.Parts.DamageAndTimeHud>().BarDamage;
        Assert.True(PlayerCar.CarDamage.Health < PlayerCar.CarDamage.MaxHealth);
        // The bar shows the lost share of health. For example, 75 of 100 health gives 1 - 0.75 =
        // 0.25, compared to two decimal places.
        Assert.Equal(1 - PlayerCar.CarDamage.Health / PlayerCar.CarDamage.MaxHealth, damage.Progress, 2);

        // Civilian traffic spawns some time after the city loads, so this steps until one exists.
        while (Object.FindObjectOfType<CivilianCarAI>() == null)
            Engine.Step();
        // Each pass rams the civilian car until health drops once more. Up to 40 rams are tried,
        // stopping as soon as the mission ends.
        for (int chase = 0; chase < 40 && !Mode.HasFinished; chase++)
        {
            float health = PlayerCar.CarDamage.Health;
            Transform taxi = Object.FindObjectOfType<CivilianCarAI>().transform;
            DriveTo(taxi.position, 0.5f, () => PlayerCar.CarDamage.Health < health);
        }
        // The loss is applied on the next frame, hence the Step before the final checks.
        Engine.Step();
        Assert.True(Mode.HasFinished);
        Assert.False(Mode.PlayerWon);
        Assert.True(PlayerCar.CarDamage.IsCarBroken);
    }

    [Fact]
    public void CiviliansFollowLanesAndTurnAtCrossingsPoliceComePerJobAndDestroyedCarsLeave()
    {
        HostTests.Start();
        Enter("BankRobberClassic");
        Engine.Wait(10f);
        OpenCity.World.Traffic.TrafficManager traffic = OpenCity.World.Traffic.TrafficManager.Instance;
        Component[] civilians = traffic.GetComponentsInChildren(typeof(CivilianCarAI), false);
        Assert.Equal(4, civilians.Length);
        Assert.Single(traffic.GetComponentsInChildren(typeof(CopCarAI), false));
        CivilianCarAI taxi = (CivilianCarAI)civilians[0];
        OpenCity.World.Traffic.Roads.Road road = taxi.Lane.Road;
        // A civilian's target is the node of its lane at its current index.
        Assert.Same(taxi.Lane.GetNode(taxi.LaneNodeIndex), taxi.Target);
        // Steps until the car moves onto another road, capped at 5000 frames.
        for (int frame = 0; frame < 5000 && taxi.Lane.Road == road; frame++)
            Engine.Step();
        Assert.NotSame(road, taxi.Lane.Road);
        Assert.Equal(0, taxi.LaneNodeIndex);

        // DestroyCar takes the car component of the civilian's object.
        traffic.DestroyCar(taxi.GetComponent<ZalvaTor.Props.Vehicles.Cars.BaseCar.Car>());
        Engine.Step();
        // Unity's null check, because the object is destroyed while the reference remains.
        Assert.True(taxi == null);
        Assert.Equal(3, traffic.GetComponentsInChildren(typeof(CivilianCarAI), false).Length);
        Engine.Wait(1f);
        // Within a second the traffic manager spawns a replacement, back to four civilians.
        Assert.Equal(4, traffic.GetComponentsInChildren(typeof(CivilianCarAI), false).Length);
    }

    /// <summary>
    /// Clears what the ad manager keeps for the whole run of the program, as a new run starts.
    /// </summary>
    private static void StartFreshRun(params string[] flags)
    {
        // Every non-public static field of the ad manager gets a fresh default-constructed value
        // of its own type.
        foreach (var field in typeof(AdManager).GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic))
        {
            // Const fields are skipped, because a literal field cannot be set through reflection.
            if (!field.IsLiteral)
                field.SetValue(null, Activator.CreateInstance(field.FieldType));
        }
        HostTests.Start(flags);
    }

    [Fact]
    public void AdsShowOnceOnTheMainMenuAtGameOverAndEveryFourthGameOverUnlessSwitchedOff()
    {
        // StartFreshRun is captured as a whole, so the startup ad's message is part of the printed
        // output.
        string printed = Run(() => StartFreshRun()).printed;
        Assert.Contains("Ad: an interstitial of site example-interstitial", printed);
        Device.Tap("QuickGame");
        Assert.DoesNotContain("Ad:", Run(() => Device.Tap("Back")).printed);

        var provider = Object.FindObjectOfType<LordaRel.AdMarvel>();
        Assert.Equal("example-interstitial", provider.siteId);
        Assert.True(provider.IsAvailable());
        // A second provider initialised with true must be available on its own. It is destroyed
        // right after so it cannot take part in the ad flow that follows.
        var rewarded = new GameObject("Rewarded").AddComponent<LordaRel.AdMarvel>();
        rewarded.Init(LordaRel.CxApi.Settings, true);
        Assert.True(rewarded.IsAvailable());
        Object.DestroyImmediate(rewarded.gameObject);
        int coins = LordaRel.AdProviderBase.Coins;
        // A failed reward leaves the coin count unchanged, while a successful one adds exactly
        // 100.
        AdMarvelAndroidAds.AdMarvelInterstitial.Last.RaiseRewardResult(false);
        Assert.Equal(coins, LordaRel.AdProviderBase.Coins);
        AdMarvelAndroidAds.AdMarvelInterstitial.Last.RaiseRewardResult(true);
        Assert.Equal(coins + 100, LordaRel.AdProviderBase.Coins);
        Assert.Contains("GAME_PAUSED", Run(() => Engine.Pause(true)).logged);

        // Four easy robberies in a row. Ad state carries across the games of one run, and only the
        // fourth shows its ad at the finish instead of with the result.
        for (int game = 1; game <= 4; game++)
        {
            Enter("BankRobberEasy");
            Engine.SetAxis("Vertical", 1);
            string atFinish = Run(() =>
            {
                // Steps until the mission finishes, capped at 2000 frames, plus one second. An ad
                // shown at game over lands in this capture.
                for (int frame = 0; frame < 2000 && !Mode.HasFinished; frame++)
                    Engine.Step();
                Engine.Wait(1f);
            }).printed;
            Engine.SetAxis("Vertical", 0);
            string atResult = Run(WaitForResult).printed;
            Assert.Equal(game == 4, atFinish.Contains("Ad:"));
            Assert.Equal(game != 4, atResult.Contains("Ad:"));
            Device.Tap("MainMenu");
            Engine.Wait(1f);
        }

        // A fresh run with no-ads resets the game-over count too, so an ad after this point would
        // come from the flag being ignored.
        StartFreshRun("no-ads");
        Enter("BankRobberEasy");
        Engine.SetAxis("Vertical", 1);
        Assert.DoesNotContain("Ad:", Run(WaitForResult).printed);
        // Quitting logs a GAME_EXITED event, as Engine.Pause(true) logged GAME_PAUSED above.
        Assert.Contains("GAME_EXITED", Run(Engine.Quit).logged);
    }

    [Fact]
    public void HudMessagesFadeInStayAndFadeOutWithTheirFontProperties()
    {
        HostTests.Start();
        Enter("BankRobberClassic");
        Engine.Step();
        TextMesh message = ZalvaTor.Gui.Hud.HudManager.GetHudPart<OpenCity.Gui.Hud.Parts.MessageHudPart>().TextMedium;
        Assert.Equal("Reach the safe zone as quickly as you can!", message.text);
        Assert.Equal(30, message.fontSize);
        Assert.Equal(FontStyle.Italic, message.fontStyle);
        Assert.Equal(0.6f, GuiManager.Instance.GuiCamera.WorldToViewportPoint(message.transform.position).y, 3);
        Engine.Wait(0.1f);
        // A tenth of a second in, the alpha must be partway, between 0.3 and 0.7.
        Assert.InRange(message.color.a, 0.3f, 0.7f);
        Engine.Wait(2f);
        Assert.Equal(1f, message.color.a);
        Engine.Wait(2.5f);
        Assert.Equal(0f, message.color.a);
    }

    [Fact]
    public void AudioStoresTheSoundSettingPlaysOnceOrInALoopAndReturnsChannelsThatEnded()
    {
        HostTests.Start();
        AudioManager audio = AudioManager.Instance;
        // The horn lasts 0.5 seconds, so by the 0.6-second wait its channel must be deactivated.
        AudioClip horn = new AudioClip("Horn", 0.5f), music = new AudioClip("Music", 1f);
        audio.Play(music, true);
        Assert.Same(music, audio.AudioSource.clip);
        Assert.True(audio.AudioSource.loop && audio.AudioSource.isPlaying);
        AudioSource channel = audio.PlayAudioOnChannel(horn, false);
        Assert.True(channel.isPlaying && channel.gameObject.activeSelf);
        Engine.Wait(0.6f);
        Assert.False(channel.gameObject.activeSelf);
        Assert.True(audio.AudioSource.isPlaying);

        // A volume above 1 is capped, so setting 2 leaves the listener at 1.
        audio.Volume = 2f;
        Assert.Equal(1f, AudioListener.volume);
        audio.SoundEnabled = false;
        Assert.Equal(0, PlayerPrefs.GetInt("SoundEnabled"));
        Assert.Equal(0f, AudioListener.volume);
        // Sound stays off after a level load, since the setting is read back from PlayerPrefs.
        Enter("BankRobberClassic");
        Assert.Equal(0f, AudioListener.volume);
    }

    [Fact]
    public void DebugMessagesShowUntilTheNextFramesMessagesAndTheChunkContainerCopiesTheRobbersPositions()
    {
        HostTests.Start();
        Enter("BankRobberClassic");
        DebugGui.ShowMessage("Cops: 1");
        DebugGui.ShowMessage("Cars: 4", Color.red);
        Engine.Step();
        // Labels appear in the order their messages were queued, and the colored message is listed
        // like the others.
        Assert.Equal(new[] { "Cops: 1", "Cars: 4" }, Engine.Labels);
        DebugGui.ShowMessage("Cops: 2");
        Engine.Step();
        Assert.Equal(new[] { "Cops: 2" }, Engine.Labels);

        // A new container is created on a fresh object and pointed at the running bank robbery
        // mode, whose waypoints it copies.
        ChunkPositionContainer container = new GameObject("Positions").AddComponent<ChunkPositionContainer>();
        container.target = (OpenCity.Gameplay.GameModes.BankRobber.BankRobberGameMode)Mode;
        container.CopyFromTarget();
        Assert.Equal(container.target.WaypointPositions, container.Positions);
    }
}
