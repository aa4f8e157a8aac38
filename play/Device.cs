// The device's side of the host: typed lines become touches, keys, axes and tilt for the engine
// stand-in, time passes in frames, and "screen" prints what the display would show.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using OpenCity.Management.CarManagement;
using UnityEngine;
using ZalvaTor.Gui;
using ZalvaTor.Gui.Components;
using ZalvaTor.Gui.Menu;

/// <summary>
/// Turns each typed line into engine calls: touch phases, taps and key presses set the input and
/// then step a frame, while axis and tilt only set a value for later frames to read, and wait lets
/// time pass. Named taps search the engine's objects for an active, enabled box collider and
/// convert its bounds centre to pixels through the GUI manager's camera. Screen walks the same
/// object list to build a plain-text report of the level, menu, texts, GUI parts, labels and car.
/// Run's result tells the reading loop whether to go on.
/// </summary>
public static class Device
{
    /// <summary>
    /// Carries out one device line; false once the run should end.
    /// </summary>
    public static bool Run(string line)
    {
        // Splitting on spaces and tabs with empty entries removed means "tap  10\t20" gives three
        // words, and a blank or "#" line is skipped while the run continues.
        string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0].StartsWith("#"))
            return true;
        switch (words[0])
        {
            case "tap":
                // Exactly three words are read as a screen point, as in "tap 640 360"; any other
                // count is read as an object name.
                if (words.Length == 3)
                    Tap(new Vector2(Number(words[1]), Number(words[2])));
                else
                    Tap(words[1]);
                break;
            case "down":
                Touch(TouchPhase.Began, words);
                break;
            case "move":
                Touch(TouchPhase.Moved, words);
                break;
            case "up":
                // Release happens where the first current touch is, or at the origin when no touch
                // is held, and then one frame runs.
                Engine.SetTouch(TouchPhase.Ended, Input.touchCount > 0 ? Input.GetTouch(0).position : Vector2.zero);
                Engine.Step();
                break;
            case "key":
                // The word must match a KeyCode member name; Enum.Parse here is case-sensitive and
                // throws on anything else.
                Engine.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1]));
                Engine.Step();
                break;
            case "axis":
                // Unlike touches and keys, axis and tilt do not step a frame, so the value only
                // takes effect when a later line runs one.
                Engine.SetAxis(words[1], Number(words[2]));
                break;
            case "tilt":
                // Only the x component of the tilt is set; y and z stay zero.
                Engine.SetTilt(new Vector3(Number(words[1]), 0, 0));
                break;
            case "wait":
                Engine.Wait(Number(words[1]));
                break;
            case "screen":
                Console.Write(Screen());
                break;
            case "quit":
                return false;
            default:
                Console.WriteLine("Unknown line: " + line);
                break;
        }
        // Even after a known line, the run stops once the engine reports it has quit, not only on
        // "quit".
        return !Engine.HasQuit;
    }

    private static float Number(string word)
    {
        // The invariant culture makes "0.5" parse the same on every machine, whatever its locale.
        return float.Parse(word, CultureInfo.InvariantCulture);
    }

    private static void Touch(TouchPhase phase, string[] words)
    {
        Engine.SetTouch(phase, new Vector2(Number(words[1]), Number(words[2])));
        Engine.Step();
    }

    /// <summary>
    /// A finger that touches the screen point and lifts there, a frame each.
    /// </summary>
    public static void Tap(Vector2 at)
    {
        // Began and Ended fall in separate frames, so the game sees a press and then a release at
        // the same point.
        Engine.SetTouch(TouchPhase.Began, at);
        Engine.Step();
        Engine.SetTouch(TouchPhase.Ended, at);
        Engine.Step();
    }

    /// <summary>
    /// Taps the active object of that name at its screen point.
    /// </summary>
    public static void Tap(string name)
    {
        Collider target = Find(name);
        // With no match a message is printed and no frame is stepped.
        if (target == null)
            Console.WriteLine("Nothing to tap: " + name);
        else
            Tap(ScreenPoint(target));
    }

    public static Collider Find(string name)
    {
        // The first match in the engine's object order wins; only a BoxCollider counts, and both
        // the object and the collider must be live.
        foreach (GameObject go in Engine.Objects)
        {
            Collider collider = go.GetComponent<BoxCollider>();
            if (go.name == name && go.activeInHierarchy && collider != null && collider.enabled)
                return collider;
        }
        return null;
    }

    public static Vector2 ScreenPoint(Collider target)
    {
        return ScreenPoint(target.bounds.center);
    }

    private static Vector2 ScreenPoint(Vector3 world)
    {
        // The GUI camera is used rather than the main camera, and the depth of the returned point
        // is dropped by the conversion to Vector2.
        Camera gui = UnityEngine.Object.FindObjectOfType<GuiManager>().GuiCamera;
        return gui.WorldToScreenPoint(world);
    }

    /// <summary>
    /// The loaded level, the active menu, the visible texts, the active GUI components with their
    /// screen points and the player's car.
    /// </summary>
    public static string Screen()
    {
        StringBuilder screen = new StringBuilder();
        screen.AppendLine("level: " + Application.loadedLevelName);
        MenuManager menus = UnityEngine.Object.FindObjectOfType<MenuManager>();
        if (menus != null && menus.ActiveMenu != null)
            screen.AppendLine("menu: " + menus.ActiveMenu.name);
        Camera main = Camera.main;
        if (main != null && main.animation != null && main.animation.isPlaying)
            screen.AppendLine("camera animation: " + main.animation.clip.name);

        List<string> gui = new List<string>();
        foreach (GameObject go in Engine.Objects)
        {
            if (!go.activeInHierarchy)
                continue;
            TextMesh text = go.GetComponent<TextMesh>();
            // A text is listed only when it is non-empty and not fully transparent, with line
            // breaks shown as " / ".
            if (text != null && text.text.Length > 0 && text.color.a > 0)
                screen.AppendLine("text " + go.name + ": " + text.text.Replace("\n", " / "));
            Bar bar = go.GetComponent<Bar>();
            SegmentedBar segments = go.GetComponent<SegmentedBar>();
            string element = null;
            // A Bar wins over a SegmentedBar, which wins over a plain GuiComponent; progress 0.756
            // prints as 76%, and three segments among five children print as 3/5.
            if (bar != null)
                element = go.name + " " + Mathf.RoundToInt(bar.Progress * 100) + "%";
            else if (segments != null)
                element = go.name + " " + segments.Segments + "/" + go.transform.childCount;
            else if (go.GetComponent<GuiComponent>() != null)
                element = go.name;
            if (element != null)
            {
                Collider collider = go.GetComponent<BoxCollider>();
                // The box collider's centre is preferred, so the listed point is where a named tap
                // would land; otherwise the transform position is used.
                Vector2 point = ScreenPoint(collider != null ? collider.bounds.center : go.transform.position);
                gui.Add(element + " (" + Mathf.RoundToInt(point.x) + " " + Mathf.RoundToInt(point.y) + ")");
            }
        }
        if (gui.Count > 0)
            screen.AppendLine("gui: " + string.Join(", ", gui));
        foreach (string label in Engine.Labels)
            screen.AppendLine("label: " + label);

        CarManager cars = UnityEngine.Object.FindObjectOfType<CarManager>();
        if (cars != null && cars.Car != null)
        {
            Vector3 at = cars.Car.transform.position;
            // The invariant culture keeps the decimal point fixed; position has one decimal and
            // heading is the yaw in whole degrees.
            screen.AppendLine(string.Format(CultureInfo.InvariantCulture, "car: {0} at ({1:0.0}, {2:0.0}, {3:0.0}) heading {4:0} at {5:0} km/h",
                cars.Car.name, at.x, at.y, at.z, cars.Car.transform.eulerAngles.y, cars.Car.SpeedKmh));
        }
        return screen.ToString();
    }
}
