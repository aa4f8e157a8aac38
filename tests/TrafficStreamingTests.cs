/*
 * Tests for lane lookup on roads, civilian car AI at intersections, timed traffic spawn jobs and
 * chunk streaming from mission level text, all run on a simulated engine. Each test resets the
 * engine scene with a level name and a setup callback, loads that level, then steps or waits
 * simulated seconds and checks the world state. Managers come from EngineScene.SceneManager and
 * are registered with AddAwesomeScene inside the setup callback.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using ZalvaTor.Core.Managers;
using ZalvaTor.Gameplay.Mission;
using ZalvaTor.Props.Vehicles.Cars.BaseCar;
using ZalvaTor.Props.Vehicles.Cars.SimpleCar;
using ZalvaTor.World;
using OpenCity.World.Streaming;
using OpenCity.World.Streaming.Level;
using OpenCity.World.Traffic;
using OpenCity.World.Traffic.Roads;

public class TrafficStreamingTests
{
    /// <summary>
    /// Builds a throwaway transform at a position, turned by yaw degrees about the vertical axis,
    /// to use as the query origin for lane lookups.
    /// </summary>
    private static Transform At(Vector3 position, float yaw)
    {
        Transform t = new GameObject("From").transform;
        t.position = position;
        t.rotation = Quaternion.Euler(0, yaw, 0);
        return t;
    }

    [Fact]
    public void ClosestFacingLaneIsTheNearestHeadingWithinTheAngle()
    {
        EngineScene.Reset(("Roads", () => { }));
        Engine.LoadLevel("Roads");
        Road road = new GameObject("Road").AddComponent<Road>();
        Lane north = Assets.Lane(road, new Vector3(0, 0, 0), new Vector3(0, 0, 50));
        Lane south = Assets.Lane(road, new Vector3(4, 0, 50), new Vector3(4, 0, 0));
        Lane farNorth = Assets.Lane(road, new Vector3(8, 0, 100), new Vector3(8, 0, 150));

        // Facing yaw 10, the north lane (heading 0) is within 45 degrees and the south lane
        // (heading 180) is not, so north is chosen.
        Assert.Same(north, road.GetClosestFacingLane(At(new Vector3(6, 0, 10), 10), 45));
        Assert.Same(south, road.GetClosestFacingLane(At(new Vector3(6, 0, 10), 180), 45));
        // Yaw 90 is 90 degrees off both headings, which is beyond the 45 degree limit, so no lane
        // matches.
        Assert.Null(road.GetClosestFacingLane(At(new Vector3(6, 0, 10), 90), 45));
        // Both northbound lanes face the query, but farNorth starts at z 100, closer to z 90 than
        // north's end at z 50.
        Assert.Same(farNorth, road.GetClosestFacingLane(At(new Vector3(8, 0, 90), 0), 45));
    }

    [Fact]
    public void ACarAtItsLaneEndTurnsThroughTheIntersectionOntoTheNextRoad()
    {
        Lane first = null, next = null, back = null;
        Assets.Make();
        SimpleCar taxi = Assets.Taxi;
        // The callback runs during LoadLevel, so the lanes are captured in outer locals for the
        // assertions below.
        EngineScene.Reset(("Roads", () =>
        {
            Road main = new GameObject("Main").AddComponent<Road>(), side = new GameObject("Side").AddComponent<Road>();
            first = Assets.Lane(main, new Vector3(0, 0, 0), new Vector3(0, 0, 20));
            // back runs west toward the crossing and next runs east away from it, so a turning car
            // should take next, not back.
            back = Assets.Lane(side, new Vector3(30, 0, 24), new Vector3(6, 0, 24));
            next = Assets.Lane(side, new Vector3(6, 0, 26), new Vector3(30, 0, 26));
            Intersection crossing = new GameObject("Crossing").AddComponent<Intersection>();
            crossing.ConnectingRoads = new List<Road> { main, side };
            first.ConnectedIntersection = crossing;
            TrafficManager traffic = EngineScene.SceneManager<TrafficManager>();
            traffic.Roads = new List<Road> { main, side };
            EngineScene.AddAwesomeScene(EngineScene.SceneManager<WorldManager>(), traffic);
        }));
        Engine.LoadLevel("Roads");

        // With identity rotation the taxi faces north along first, one unit past its start.
        CivilianCarAI driver = ((SimpleCar)Object.Instantiate(taxi, new Vector3(0, 0, 1), Quaternion.identity)).GetComponent<CivilianCarAI>();
        Engine.Step();
        Assert.Same(first, driver.Lane);
        Assert.Same(first.GetNode(1), driver.Target);
        // Three simulated seconds cover the remaining 19 units of first and the turn at the
        // crossing.
        Engine.Wait(3f);
        Assert.Same(next, driver.Lane);
        Assert.NotSame(back, driver.Lane);

        Intersection deadEnd = new GameObject("DeadEnd").AddComponent<Intersection>();
        deadEnd.ConnectingRoads = new List<Road> { next.Road };
        // An intersection with a single road can only hand back the road the car came from.
        Assert.Same(next.Road, deadEnd.GetRoad(next.Road));

        // Facing -90 degrees points the car west along back, and its lane is set by hand before
        // the first step.
        CivilianCarAI placed = ((SimpleCar)Object.Instantiate(taxi, new Vector3(30, 0, 24), Quaternion.Euler(0, -90, 0))).GetComponent<CivilianCarAI>();
        placed.Lane = back;
        Engine.Step();
        Assert.NotNull(placed.Target);
    }

    [Fact]
    public void SpawnJobsKeepTheirCountAwayFromThePlayerAfterTheDelay()
    {
        Road road = null;
        EngineScene.Reset(("Roads", () =>
        {
            road = new GameObject("Road").AddComponent<Road>();
            Assets.Lane(road, new Vector3(0, 0, 0), new Vector3(0, 0, 100), new Vector3(0, 0, 200));
            TrafficManager traffic = EngineScene.SceneManager<TrafficManager>();
            traffic.Roads = new List<Road> { road };
            // Spawning is held back for one second after load, so nothing appears at 0.5 seconds.
            traffic.StartDelay = 1f;
            EngineScene.AddAwesomeScene(EngineScene.SceneManager<WorldManager>(), traffic);
        }));
        Engine.LoadLevel("Roads");
        Player player = WorldManager.Instance.AddPlayer<Player>();
        TrafficSpawnJob job = new TrafficSpawnJob { CarCount = 2, SpawnInterval = 0.1f };
        Assets.Make();
        player.Controllable = (Car)Object.Instantiate(Assets.Rebel, Vector3.zero, Quaternion.identity);
        job.CarPrefabs.Add(Assets.Taxi);
        List<Car> spawned = new List<Car>();
        TrafficManager traffic = TrafficManager.Instance;
        traffic.RegisterSpawnJob(job).OnCarSpawned += spawned.Add;

        Engine.Wait(0.5f);
        Assert.Empty(spawned);
        Engine.Wait(1f);
        Assert.Equal(2, spawned.Count);
        // The player sits at the origin, so every spawn lands on the far lane nodes at z 100 or
        // beyond.
        Assert.All(spawned, car => Assert.True(car.transform.position.z >= 100));

        traffic.DestroyCar(spawned[0]);
        Engine.Wait(0.5f);
        Assert.Equal(3, spawned.Count);
        // A destroyed Unity object compares equal to null through Unity's overloaded ==, which
        // Assert.Null would not see.
        Assert.True(spawned[0] == null);
    }

    [Fact]
    public void ChunkLevelPutsItsNamedChunksOnTheGridAndTellsOnceWhenTheyAreIn()
    {
        GameObject straight = Engine.Asset(() => new GameObject("Straight")), cross = Engine.Asset(() => new GameObject("Cross"));
        Mission mission = Engine.Asset(() => new GameObject("Drive").AddComponent<Mission>());
        // The first line is the cell size and each later line is a row of chunk names, where "."
        // leaves a cell empty. Column 1.5 and row 2 times 50 give (75, 0, 100).
        mission.Level = new TextAsset("50\nStraight . Cross\nCross Straight\n");
        EngineScene.Reset(("City", () =>
        {
            ChunkStreamingManager streaming = EngineScene.SceneManager<ChunkStreamingManager>();
            streaming.ChunkPrefabs = new List<GameObject> { straight, cross };
            EngineScene.AddAwesomeScene(streaming);
        }));
        MissionManager.SetMission(mission, true);
        Engine.LoadLevel("City");
        int loaded = 0;
        ChunkStreamingManager.Instance.OnChunksLoaded += () => loaded++;

        ChunkLevel level = ChunkStreamingManager.Instance.Level;
        Assert.Equal(new Vector3(75, 0, 100), level.GetWorldPosition(new Vector2(1.5f, 2)));
        List<Vector3> crosses = new List<Vector3>();
        foreach (Transform chunk in ChunkStreamingManager.Instance.transform)
        {
            if (chunk.name == "Cross(Clone)")
                crosses.Add(chunk.position);
        }
        // Cross sits at column 2 of row 0 and column 0 of row 1, giving x 100 and z 50.
        Assert.Equal(new[] { new Vector3(100, 0, 0), new Vector3(0, 0, 50) }, crosses);
        // The four named cells each make a chunk, and the "." cell makes none.
        Assert.Equal(4, ChunkStreamingManager.Instance.transform.childCount);

        // The handler is attached after loading, so the count stays zero until time passes.
        Assert.Equal(0, loaded);
        Engine.Wait(0.2f);
        Assert.Equal(1, loaded);
    }
}
