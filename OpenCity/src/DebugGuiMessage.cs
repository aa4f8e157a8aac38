using UnityEngine;

/// <summary>
/// One line of text for DebugGui, with its colour.
/// </summary>
public struct DebugGuiMessage
{
    public string text;
    public Color color;
}
