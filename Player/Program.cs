using System;

namespace Player
{
    /// <summary>The start: `dotnet run --project Player -- [--scene NAME] [--add TYPE] [--field TYPE.field=VALUE]`, input on standard input.</summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var player = new UnityPlayer(Console.Out);
            return player.Run(args, Console.In);
        }
    }
}
