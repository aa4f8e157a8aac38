using ZalvaTor.Gameplay;

namespace ZalvaTor.World {
    /// <summary>
    /// Controller that stands for a player in the world; WorldManager keeps the spawned ones.
    /// </summary>
    public class Player : Controller {
    }
}
