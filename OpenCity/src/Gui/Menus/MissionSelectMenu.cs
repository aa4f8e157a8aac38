/*
 * Menu with a single back button: Awake subscribes the handler, and a click asks MenuManager to
 * deactivate the current menu.
 */
using ZalvaTor.Core.Managers;
using ZalvaTor.Gui.Components;
using ZalvaTor.Gui.Menu;

namespace OpenCity.Gui.Menus
{
    /// <summary>
    ///     Menu that allows selecting missions.
    /// </summary>
    public class MissionSelectMenu : Menu
    {
        public Button ButtonBack;

        private void Awake()
        {
            ButtonBack.OnClicked += OnBackClicked;
        }

        private void OnBackClicked(GuiComponent sender)
        {
            MenuManager.Instance.DeactivateMenu();
        }
    }
}
