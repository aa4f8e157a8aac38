using System;
using System.Collections.Generic;
using UnityEngine;
using ZalvaTor.Audio;
using ZalvaTor.Core;
using ZalvaTor.Core.Asset;
using ZalvaTor.Core.Managers;
using ZalvaTor.Core.Pooling;
using ZalvaTor.Gameplay.Achievement;
using ZalvaTor.Gameplay.Mission;
using ZalvaTor.Gui;
using ZalvaTor.Gui.Components;
using ZalvaTor.Input;

/// <summary>
/// A game made of the engine's own parts: a core prefab with the core managers, and scenes that
/// an AwesomeScene joins to it with their own managers.
/// </summary>
static class EngineScene
{
    public static AwesomeCore CorePrefab;
    public static AchievementDatabase Achievements;
    public static AssetLibrary Library;

    /// <summary>
    /// A fresh engine with the core prefab made and the given scenes registered, each built by
    /// AddAwesomeScene plus its own objects.
    /// </summary>
    public static void Reset(params (string name, Action build)[] scenes)
    {
        Engine.Reset(1280, 720, 320, null);
        Achievements = ScriptableObject.CreateInstance<AchievementDatabase>();
        Library = ScriptableObject.CreateInstance<AssetLibrary>();
        CorePrefab = Engine.Asset(() =>
        {
            AwesomeCore core = new GameObject("AwesomeCore").AddComponent<AwesomeCore>();
            PoolingManager pooling = SceneManager<PoolingManager>();
            pooling.PrefabsToPool = new List<GameObject>();
            pooling.PoolSizes = new List<int>();
            AchievementManager achievementManager = SceneManager<AchievementManager>();
            achievementManager.AchievementDatabase = Achievements;
            AssetManager assetManager = SceneManager<AssetManager>();
            assetManager.Library = Library;
            core.managers = new List<ManagerHandle>
            {
                SceneManager<GameManager>(), SceneManager<AudioManager>(), pooling, SceneManager<GuiManager>(),
                SceneManager<InputManager>(), achievementManager, assetManager
            };
            return core;
        });
        foreach (var scene in scenes)
            Engine.RegisterScene(scene.name, scene.build);
    }

    /// <summary>
    /// The scene's main camera and its AwesomeScene with the given scene managers.
    /// </summary>
    public static AwesomeScene AddAwesomeScene(params ManagerHandle[] sceneManagers)
    {
        GameObject cam = new GameObject("Main Camera", typeof(Camera), typeof(Animation));
        cam.tag = "MainCamera";
        AwesomeScene scene = new GameObject("AwesomeScene").AddComponent<AwesomeScene>();
        scene.awesomeCorePrefab = CorePrefab;
        scene.managerInstances = new List<ManagerHandle>(sceneManagers);
        return scene;
    }

    /// <summary>
    /// A manager on an object of its own type's name, as the core looks them up.
    /// </summary>
    public static T SceneManager<T>() where T : ManagerHandle
    {
        return new GameObject(typeof(T).Name).AddComponent<T>();
    }

    /// <summary>
    /// A touchable GUI component: a sprite with a box collider, placed in the GUI camera's view.
    /// </summary>
    public static T AddGui<T>(string name, float x, float y, float width = 1, float height = 1) where T : GuiComponent
    {
        GameObject go = new GameObject(name);
        go.AddComponent<SpriteRenderer>().sprite = new Sprite(new Vector2(width, height));
        go.AddComponent<BoxCollider>().size = new Vector3(width, height, 1);
        go.transform.parent = AwesomeCore.GetTransform(CoreTransforms.Gui);
        go.transform.localPosition = new Vector3(x, y, 5);
        return go.AddComponent<T>();
    }
}
