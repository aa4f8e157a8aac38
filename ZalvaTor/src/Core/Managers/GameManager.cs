/*
 * Manager exposing the scene's main camera, looked up on every access.
 */
using ZalvaTor.Gui;
using ZalvaTor.Gui.Menu;
using UnityEngine;

namespace ZalvaTor.Core.Managers
{
    public class GameManager : Manager<GameManager>
    {
        public Camera MainCamera { get { return Camera.main; } }
    }
}
