namespace ZalvaTor.Core {
    /// <summary>
    /// Root objects the core keeps in each scene; AwesomeCore maps each to its object name.
    /// </summary>
    public enum CoreTransforms {
        Managers,
        SceneManagers,
        Gui,
        Players
    }
}
