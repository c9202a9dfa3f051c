/*
 * Runs one round of the example host for a test. Each Host makes a new temporary folder with a
 * BepInEx config folder, optionally writes the plug-in's config file there, and makes that folder
 * the current directory. It then sends console output to a buffer that Out and Count read. The
 * working directory and Console.Out are process-wide, so test parallelisation is turned off, and
 * Dispose restores the previous writer.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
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
        /// <summary>Spawns a moose and stands the host at its left side, facing it.</summary>
        public static Host Beside(string cfg = null, bool still = true)
        {
            var h = new Host(cfg);
            h.Run("press f8", "wait 0.1");
            var m = h.Moose;
            m.agent.ResetPath();
            m.moveTowardsDestination = false;
            if (still) m.AIIntervalTime = 1000f;
            var p = h.Round.players[0].transform;
            // Moving 1.6 units against the moose's right axis and looking along that axis puts the
            // player at its left side, facing it.
            p.position = m.transform.position - m.transform.right * 1.6f;
            p.rotation = Quaternion.LookRotation(m.transform.right);
            return h;
        }

        /// <summary>
        /// Counts matching lines rather than occurrences, so a line holding the text twice counts
        /// once.
        /// </summary>
        public int Count(string text) { return Out.Split('\n').Count(l => l.Contains(text)); }
        public void Dispose() { Console.SetOut(stdout); }
    }
}
