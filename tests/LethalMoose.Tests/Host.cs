using System;
using System.IO;
using System.Linq;
using LethalMoose.Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LethalMoose.Tests
{
    /// <summary>A round of the example host in a fresh folder, with its output captured.</summary>
    public class Host : IDisposable
    {
        readonly StringWriter log = new StringWriter();
        readonly TextWriter stdout = Console.Out;
        public Round Round;

        public Host(string cfg = null)
        {
            var dir = Path.Combine(Path.GetTempPath(), "moose-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "BepInEx", "config"));
            if (cfg != null) File.WriteAllText(Path.Combine(dir, "BepInEx", "config", "lethalmoose.bullmoose.cfg"), cfg);
            Environment.CurrentDirectory = dir;
            Console.SetOut(log);
            Round = new Round();
        }

        public string Out { get { return log.ToString(); } }
        public void Run(params string[] lines) { foreach (var l in lines) Round.Run(l); }
        public MooseAI Moose { get { return Round.Moose.Single(); } }
        public int Count(string text) { return Out.Split('\n').Count(l => l.Contains(text)); }
        public void Dispose() { Console.SetOut(stdout); }
    }
}
