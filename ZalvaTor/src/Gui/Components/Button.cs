namespace ZalvaTor.Gui.Components
{
	/// <summary>
	/// Touch button: a GuiComponent whose presses and clicks others listen to.
	/// </summary>
	public class Button : GuiComponent
	{
	}
}
