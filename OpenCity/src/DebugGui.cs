/*
 * Collects debug text messages posted during a frame and draws them stacked down the screen with
 * the immediate-mode GUI. The static ShowMessage overloads append to the singleton's list.
 * LateUpdate arms a flag so that the first message posted in the next frame clears the previous
 * frame's list. OnGUI places each message below the one before it, moving down in proportion to
 * its line count.
 */
using System.Collections.Generic;
using ZalvaTor.Core.Managers;
using UnityEngine;

public class DebugGui : Manager<DebugGui> 
{
	public GUIStyle style;
	public Vector2 viewportPosition = new Vector2(0.02f, 0.02f);
	public Vector2 viewportSize = new Vector2(1f, 1f);
	public float lineSpacing = 0.05f;
	private List<DebugGuiMessage> messages = new List<DebugGuiMessage>();
	/// <summary>
	/// True from LateUpdate until the next post; it marks the list as last frame's, to be dropped
	/// before a new message is added.
	/// </summary>
	private bool dumpMessages;


	public static void ShowMessage(DebugGuiMessage message)
	{
		if (Instance.dumpMessages) {
			Instance.messages.Clear ();
			Instance.dumpMessages = false;
		}
		Instance.messages.Add (message);
	}

	private void LateUpdate ()
	{
		// Still set here means nothing was posted this frame, so nothing is shown.
		if (dumpMessages)
			messages.Clear ();
		dumpMessages = true;
	}

	public static void ShowMessage(string msg)
	{
		ShowMessage (new DebugGuiMessage() {
			text = msg,
			color = Color.white
		});
	}

	public static void ShowMessage(string msg, Color color)
	{
		ShowMessage (new DebugGuiMessage() {
			text = msg,
			color = color
		});
	}

	private void OnGUI ()
	{
		if (messages.Count == 0)
			return;

		if (messages.Count > 20)
			Debug.LogWarning("Displaying too many DebugGuiMessages!");

		Vector2 scale = new Vector2 (Screen.width, Screen.height);

		// Viewport fractions become pixels, e.g. a position x of 0.02 on a 1920-wide screen starts
		// the labels at 38.4 px.
		Rect viewportRect = new Rect(scale.x * viewportPosition.x, scale.y * viewportPosition.y, viewportSize.x * scale.x, viewportSize.y * scale.y);

		foreach (DebugGuiMessage m in messages) 
		{
			style.normal.textColor = m.color;
			GUI.Label(viewportRect, m.text, style);
			int lineCount = m.text.Split('\n').Length;
			// Each line moves the next label down by lineSpacing times the screen height, e.g. a
			// two-line message on a 1080-high screen with 0.05 spacing moves it 0.05 * 1080 * 2 =
			// 108 px.
			viewportRect.y += lineSpacing * scale.y * lineCount;
		}
	}
}
