// Stand-in for the maker's framework, namespace engine (written from its callers in src/).
namespace engine
{
    public static class LG
    {
        public static bool Debug;

        public static void i(string message) => UnityEngine.Debug.Log(message);
    }

    public static class GameEngine
    {
        /// <summary>No FPS counter here: it keeps the flag.</summary>
        public static bool fpsShown;

        public static void ShowFPS(bool show) => fpsShown = show;
    }
}
