// Stand-in for UnityEngine.Application (Unity 6 engine API): the data folder the host sets, and Quit.
using System;
using System.IO;
using StandIn;

namespace UnityEngine
{
    public static class Application
    {
        static string s_PersistentDataPath;

        public static bool isPlaying => true;

        /// <summary>The host sets this folder; by default a folder under the user's local data.</summary>
        public static string persistentDataPath
        {
            get => s_PersistentDataPath ??= Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "forge-game");
            set => s_PersistentDataPath = value;
        }

        public static void Quit()
        {
            PlayerPrefs.Save();
            Engine.QuitRequested = true;
        }
    }
}
