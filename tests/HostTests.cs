using System;
using System.IO;
using OpenCity.Gui.Menus;
using UnityEngine;
using Xunit;
using ZalvaTor.Gui.Menu;

public class HostTests
{
    /// <summary>
    /// The host's game with the ad settings beside the tests, preferences in memory only.
    /// </summary>
    public static void Start(params string[] flags)
    {
        Program.Start(null, Path.Combine(AppContext.BaseDirectory, "ads.settings"), flags);
    }

    [Fact]
    public void TheFirstSceneShowsTheMainMenu()
    {
        Start();
        Assert.Equal("MainMenu", Application.loadedLevelName);
        Assert.IsType<OcMainMenu>(MenuManager.Instance.ActiveMenu);
        Assert.Contains("menu: OcMainMenu", Device.Screen());
    }
}
