using System;
using System.IO;

namespace Player
{
    /// <summary>The start: `dotnet run --project Player -- [--scene NAME] [--add TYPE] [--field TYPE.field=VALUE]`, input on standard input.</summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // PlayerPrefs are kept on disk between runs, as the player keeps them: in UNITY_PLAYERPREFS, else one
            // file in the user's config folder.
            string prefs = Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS");
            if (string.IsNullOrEmpty(prefs)) prefs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Program", "playerprefs.json");
            var player = new UnityPlayer(Console.Out) { PlayerPrefsFile = prefs };
            return player.Run(args, Console.In);
        }
    }
}
