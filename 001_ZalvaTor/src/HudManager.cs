using UnityEngine;
using ZalvaTor.Core;
using ZalvaTor.Core.Managers;
using ZalvaTor.Gui.Hud.Parts;
