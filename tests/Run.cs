using System.IO;
using Player;
using UnityStandIn;

namespace Tests
{
    /// <summary>A run of the Player as a test drives it: the same class and commands as `dotnet run --project Player`.</summary>
    public sealed class Run
    {
        private readonly StringWriter _out = new StringWriter();
        public UnityPlayer Player { get; }

        private Run(string[] args)
        {
            Player = new UnityPlayer(_out);
            Player.Start(args);
        }

        public static Run Start(params string[] args) => new Run(args);

        /// <summary>Carries out input commands, one a line, and returns what they printed.</summary>
        public string Input(params string[] lines)
        {
            int from = _out.GetStringBuilder().Length;
            foreach (var line in lines) Player.Execute(line);
            return _out.ToString().Substring(from);
        }

        public string Show(string name = null) => Player.Show(name);
        public string Output => _out.ToString();
        public int ScriptExceptions => Engine.Exceptions.Count;
    }
}
