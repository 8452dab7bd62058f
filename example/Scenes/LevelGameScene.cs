using UnityEngine.SceneManagement;

namespace Example
{
    /// <summary>The game level; filled by the player, mine, forge, crafting and order issues.</summary>
    public static class LevelGameScene
    {
        public static void Build(Scene scene)
        {
        }
    }
}
