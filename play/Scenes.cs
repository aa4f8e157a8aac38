// What the engine would load from the game's three scenes: their objects, components and field
// values, registered in the order that gives each its index.
using System.Collections.Generic;
using OpenCity.Gameplay;
using OpenCity.Management;
using OpenCity.Management.Camera;
using OpenCity.Management.CarManagement;
using OpenCity.World.Streaming;
using OpenCity.World.Traffic;
using OpenCity.World.Traffic.Roads;
using UnityEngine;
using ZalvaTor.Core;
using ZalvaTor.Core.Managers;
using ZalvaTor.Gameplay.GameMode;
using ZalvaTor.Gameplay.Mission;
using ZalvaTor.Gui.Components;
using ZalvaTor.Gui.Hud;
using ZalvaTor.Gui.Menu;

/// <summary>
/// Builds the game's scenes in code and hands each builder to the engine by name. Every builder
/// makes a tagged main camera, and MainMenu and TheCity also make an AwesomeScene object whose
/// manager list is filled by Manager, so managers sit in that list in the order they are created.
/// TheCity first lays out a rectangular ring of roads joined by four crossings and places crates,
/// then creates its managers and fills their fields with prefabs from Assets, passing the road list
/// to traffic. LoadingScreen holds only a loading manager and its progress bar.
/// </summary>
public static class Scenes
{
    public static void Register()
    {
        Engine.RegisterScene("MainMenu", MainMenu);
        Engine.RegisterScene("LoadingScreen", LoadingScreen);
        Engine.RegisterScene("TheCity", TheCity);
    }

    private static Camera MainCamera(Vector3 position, float yaw)
    {
        GameObject go = new GameObject("Main Camera", typeof(Camera));
        // The tag lets Camera.main find this camera, which Device.Screen uses to report a playing
        // camera animation.
        go.tag = "MainCamera";
        go.transform.position = position;
        // Each camera is pitched down 10 degrees, with the yaw given by the caller.
        go.transform.rotation = Quaternion.Euler(10, yaw, 0);
        return go.GetComponent<Camera>();
    }

    private static T Manager<T>(List<ManagerHandle> managers) where T : ManagerHandle
    {
        // Each manager gets its own object named after its type, such as "MenuManager", and is
        // appended to the shared list.
        T manager = new GameObject(typeof(T).Name).AddComponent<T>();
        managers.Add(manager);
        return manager;
    }

    private static List<ManagerHandle> AwesomeScene()
    {
        AwesomeScene scene = new GameObject("AwesomeScene").AddComponent<AwesomeScene>();
        scene.awesomeCorePrefab = Assets.Core;
        // The new list is both stored on the scene and returned, so managers added by the caller
        // land in the scene's own list.
        scene.managerInstances = new List<ManagerHandle>();
        return scene.managerInstances;
    }

    private static void MainMenu()
    {
        // The menu camera gets an Animation component, which Device.Screen reads when reporting a
        // playing clip.
        MainCamera(new Vector3(25, 4, 60), 270).gameObject.AddComponent<Animation>();
        List<ManagerHandle> managers = AwesomeScene();
        MenuManager menus = Manager<MenuManager>(managers);
        menus.StartingMenu = Assets.MainMenu;
        menus.MenuPrefabs = new List<Menu> { Assets.MainMenu, Assets.QuickGame, Assets.Garage, Assets.MissionSelect };
        Manager<MissionManager>(managers).MissionDatabase = Assets.MissionDatabase;
        Manager<MainMenuManager>(managers);
    }

    private static void LoadingScreen()
    {
        MainCamera(Vector3.zero, 0);
        SceneLoadingManager loading = new GameObject("SceneLoadingManager").AddComponent<SceneLoadingManager>();
        GameObject bar = new GameObject("LoadingBar");
        bar.AddComponent<SpriteRenderer>().sprite = new Sprite(new Vector2(1, 1));
        loading.progressBar = bar.AddComponent<Bar>();
        loading.progressBar.maxScale = new Vector2(10, 0.5f);
    }

    private static void TheCity()
    {
        Camera camera = MainCamera(new Vector3(2, 3, 0), 0);
        camera.gameObject.AddComponent<FovTuner>();
        camera.gameObject.AddComponent<CameraInterface>();
        CameraController thirdPerson = new GameObject("ThirdPerson").AddComponent<CarThirdPersonCamera>();
        thirdPerson.CameraType = CameraType.ThirdPerson;
        // Both camera controllers are children of the main camera.
        thirdPerson.transform.parent = camera.transform;
        CameraController firstPerson = new GameObject("FirstPerson").AddComponent<CarFirstPersonCamera>();
        firstPerson.CameraType = CameraType.FirstPerson;
        firstPerson.transform.parent = camera.transform;

        // Roads are built before the managers so the traffic manager can be given the finished
        // list.
        List<Road> roads = Roads();
        Props();

        List<ManagerHandle> managers = AwesomeScene();
        Manager<WorldManager>(managers);
        Manager<HudManager>(managers).HudParts = new List<ZalvaTor.Gui.Hud.Parts.HudPart>(Assets.CityHud);
        MenuManager menus = Manager<MenuManager>(managers);
        menus.PauseMenu = Assets.PauseMenu;
        menus.MenuPrefabs = new List<Menu> { Assets.PauseMenu, Assets.GameOver, Assets.MissionSelect };
        Manager<CarManager>(managers).TestCarPrefab = Assets.Rebel;
        Manager<TrafficManager>(managers).Roads = roads;
        Manager<ChunkStreamingManager>(managers).ChunkPrefabs = Assets.Chunks;
        EffectManager effects = Manager<EffectManager>(managers);
        effects.WoodBreakingSounds = new List<AudioClip> { Assets.WoodBreaking };
        effects.PropHitSound = Assets.PropHit;
        effects.WoodBreakEffect = Assets.WoodBreak;
        effects.CarExplosionEffect = Assets.Explosion;
        Manager<DebugGui>(managers).style = new GUIStyle();
        Manager<GameModeManager>(managers);
        Manager<MissionManager>(managers).MissionDatabase = Assets.MissionDatabase;
    }

    /// <summary>
    /// A ring of four roads round the blocks, a lane each way with traffic on the right of a wide
    /// middle, and a crossing at each corner joining the two roads that meet there.
    /// </summary>
    private static List<Road> Roads()
    {
        // The corners trace a 200 by 300 rectangle; road i runs from corner i to corner i+1, and
        // the last road wraps from corner 3 back to corner 0.
        Vector3[] corners = { new Vector3(0, 0, 0), new Vector3(0, 0, 300), new Vector3(200, 0, 300), new Vector3(200, 0, 0) };
        List<Road> roads = new List<Road>();
        Intersection[] crossings = new Intersection[4];
        for (int i = 0; i < 4; i++)
        {
            crossings[i] = new GameObject("Crossing" + i).AddComponent<Intersection>();
            crossings[i].transform.position = corners[i];
            crossings[i].ConnectingRoads = new List<Road>();
        }
        for (int i = 0; i < 4; i++)
        {
            Vector3 from = corners[i], to = corners[(i + 1) % 4];
            Road road = new GameObject("Road" + i).AddComponent<Road>();
            // Each road gets two opposite lanes, each ending at the crossing it drives towards, so
            // every crossing collects two roads: Crossing0 gets Road0 and Road3.
            Assets.Lane(road, LanePoints(from, to)).ConnectedIntersection = crossings[(i + 1) % 4];
            Assets.Lane(road, LanePoints(to, from)).ConnectedIntersection = crossings[i];
            crossings[i].ConnectingRoads.Add(road);
            crossings[(i + 1) % 4].ConnectingRoads.Add(road);
            roads.Add(road);
        }
        return roads;
    }

    /// <summary>
    /// Nodes every 50 m or less on the right-hand side of the way from one corner to the other,
    /// stopping short of the crossings.
    /// </summary>
    private static Vector3[] LanePoints(Vector3 from, Vector3 to)
    {
        Vector3 direction = (to - from).normalized;
        // This is the travel direction turned a quarter to the right and scaled to 4 m; heading +z
        // gives an offset of (4, 0, 0).
        Vector3 right = new Vector3(direction.z, 0, -direction.x) * 4;
        // Six metres are trimmed at each end, keeping the nodes clear of the crossings.
        float length = Vector3.Distance(from, to) - 12;
        // A 300 m road gives length 288 and 5 + 2 = 7 nodes 48 m apart, while a 200 m road gives
        // 188 and 5 nodes 47 m apart. Adding 2 keeps at least two nodes, so count - 1 is never
        // zero.
        int count = Mathf.FloorToInt(length / 50) + 2;
        Vector3[] points = new Vector3[count];
        for (int i = 0; i < count; i++)
            points[i] = from + right + direction * (6 + length * i / (count - 1));
        return points;
    }

    /// <summary>
    /// Crates in the middle of the south road, where destruction starts, and along the other
    /// roads' sides.
    /// </summary>
    private static void Props()
    {
        List<Vector3> places = new List<Vector3>();
        // Six crates sit 12 m apart from x 40 to 100 on the z = 0 line, which is the middle of
        // Road3.
        for (int i = 0; i < 6; i++)
            places.Add(new Vector3(40 + i * 12, 0.5f, 0));
        // Five crates run 9 m outside Road0, which lies on x = 0, every 50 m from z 40 to 240.
        for (int i = 0; i < 5; i++)
            places.Add(new Vector3(-9, 0.5f, 40 + i * 50));
        // Four crates run 9 m beyond Road1, which lies on z = 300, every 40 m from x 30 to 150.
        for (int i = 0; i < 4; i++)
            places.Add(new Vector3(30 + i * 40, 0.5f, 309));
        foreach (Vector3 place in places)
            Object.Instantiate(Assets.Crate, place, Quaternion.identity);
    }
}
