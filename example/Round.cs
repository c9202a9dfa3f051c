/*
 * The host's part of a round: a landed outdoor moon with a flat walkable ground, outside AI nodes,
 * the game's managers, the local player (the host) and one more player, and the plug-in loaded as
 * the mod loader does. Run turns one typed command into input, player moves and frames.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BepInEx.Configuration;
using GameNetcodeStuff;
using LethalLib.Modules;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem;

namespace LethalMoose.Example
{
    /// <summary>A plain enemy: it loses HP when hit and dies at 0.</summary>
    public class PlainEnemy : EnemyAI
    {
        /// <summary>
        /// The base call may play the hit sound even for a dead enemy, and after it a dead enemy
        /// ignores the hit. Otherwise HP drops by the force, and reaching 0 or less kills the enemy
        /// through KillEnemyOnOwnerClient, which in the stub returns unless IsOwner. Example: from
        /// 10 HP, hits of 4 leave 6, then 2, then -2, so the third hit kills.
        /// </summary>
        public override void HitEnemy(int force = 1, PlayerControllerB playerWhoHit = null, bool playHitSFX = false, int hitID = -1)
        {
            base.HitEnemy(force, playerWhoHit, playHitSFX, hitID);
            if (isEnemyDead) return;
            enemyHP -= force;
            Console.WriteLine(name + " hit for " + force + ", HP " + enemyHP);
            if (enemyHP <= 0) KillEnemyOnOwnerClient();
        }
    }

    /// <summary>
    /// Builds the scene in its constructor. Run then turns commands into input, player or round
    /// changes, and Wait advances frames. The plug-in is added last, so when its Awake runs the
    /// managers, AI nodes and players already exist.
    /// </summary>
    public class Round
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        public readonly PlayerControllerB[] players;
        public readonly StartOfRound sor;
        public readonly Plugin plugin;
        public readonly List<PlainEnemy> enemies = new List<PlainEnemy>();
        /// <summary>
        /// Walk target on the ground plane and speed in units per second for each player, indexed
        /// like players; a null target means the player stands still.
        /// </summary>
        readonly Vector3?[] walkTo = new Vector3?[2];
        readonly float[] walkSpeed = new float[2];

        public Round()
        {
            // Static state is reset before anything is built: the LethalLib enemy and prefab lists
            // are emptied, the input devices are new, and there are no global input actions. This
            // makes a second Round start as empty as the first.
            Engine.Reset();
            Enemies.spawnableEnemies.Clear();
            NetworkPrefabs.registered.Clear();
            Keyboard.current = new Keyboard();
            Mouse.current = new Mouse();
            InputSystem.actions = null;
            // Local client id 0 matches the host player's actualClientId; the role command later
            // sets IsServer and IsHost together.
            NetworkManager.Singleton = new NetworkManager { IsServer = true, IsHost = true, LocalClientId = 0 };
            // Plugin.Cfg is checked for null because a sound may play before the plug-in's config
            // exists; clip names print only while its Debug setting is on.
            AudioSource.played = (src, clip) =>
            {
                if (Plugin.Cfg != null && Plugin.Cfg.Debug.Value) Console.WriteLine("[Debug  :     Audio] " + clip.name);
            };

            // flat ground, walkable 100 units around the ship
            NavMesh.planeY = 0f;
            NavMesh.halfSize = 100f;
            var ground = new GameObject("Ground");
            var gc = ground.AddComponent<BoxCollider>();
            // A centre of -0.5 with height 1 puts the top face at y 0, level with NavMesh.planeY,
            // and a width of 200 spans -100 to 100 like NavMesh.halfSize.
            gc.center = new Vector3(0f, -0.5f, 0f);
            gc.size = new Vector3(200f, 1f, 200f);

            var managers = new GameObject("Systems");
            sor = managers.AddComponent<StartOfRound>();
            var rm = managers.AddComponent<RoundManager>();
            managers.AddComponent<HUDManager>();
            var gnm = managers.AddComponent<GameNetworkManager>();
            managers.AddComponent<IngamePlayerSettings>();
            var nodes = new List<GameObject>();
            // x and z each take -60, -30, 0, 30 and 60, giving a 5 by 5 grid of 25 nodes 30 apart,
            // all inside the walkable square.
            for (int x = -60; x <= 60; x += 30)
                for (int z = -60; z <= 60; z += 30)
                {
                    var n = new GameObject("OutsideAINode");
                    n.tag = "OutsideAINode";
                    n.transform.position = new Vector3(x, 0f, z);
                    nodes.Add(n);
                }
            rm.outsideAINodes = nodes.ToArray();

            players = new[] { Player(0, "Host", new Vector3(0f, 0f, 0f)), Player(1, "Guest", new Vector3(10f, 0f, -10f)) };
            sor.allPlayerScripts = players;
            sor.inShipPhase = false;
            sor.shipHasLanded = true;
            // Makes the host the local player; in the stub, only the local player reacts to the
            // Interact key.
            gnm.localPlayerController = players[0];

            // the mod loader: a manager object with the plug-in added, whose Awake runs at once
            plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        }

        /// <summary>
        /// The camera child sits 2.2 above the feet and becomes gameplayCamera, the point from
        /// which the stub player measures interact reach.
        /// </summary>
        static PlayerControllerB Player(ulong id, string name, Vector3 at)
        {
            var go = new GameObject("Player" + id) { layer = 3 };
            go.tag = "Player";
            go.transform.position = at;
            var p = go.AddComponent<PlayerControllerB>();
            p.actualClientId = id;
            p.playerUsername = name;
            var cam = new GameObject("Camera");
            cam.transform.SetParent(go.transform, false);
            cam.transform.localPosition = new Vector3(0f, 2.2f, 0f);
            p.gameplayCamera = cam.AddComponent<Camera>();
            p.movementAudio = go.AddComponent<AudioSource>();
            return p;
        }

        /// <summary>
        /// Searches the scene on every read, so newly spawned moose are seen; status numbers moose
        /// in the order this returns.
        /// </summary>
        public MooseAI[] Moose { get { return UnityEngine.Object.FindObjectsOfType<MooseAI>(); } }

        /// <summary>Runs frames for the given seconds, moving walking players first in each.</summary>
        public void Wait(float seconds)
        {
            // Rounds seconds to whole frames, with at least one. Example at a frame time of 0.02:
            // wait 0.05 gives 2.5, which Math.Round takes to the even 2, and wait 0 still runs 1
            // frame.
            int frames = Math.Max(1, (int)Math.Round(seconds / Engine.FrameTime));
            for (int f = 0; f < frames; f++)
            {
                for (int i = 0; i < players.Length; i++) Walk(i);
                Engine.Frame();
            }
        }

        void Walk(int i)
        {
            var p = players[i];
            // A dead player, or one locked in an interact animation, keeps the target but does not
            // move; walking resumes once the animation ends.
            if (walkTo[i] == null || p.isPlayerDead || p.inSpecialInteractAnimation) return;
            var to = walkTo[i].Value - p.transform.position; to.y = 0f;
            float step = walkSpeed[i] * Engine.FrameTime;
            // Within one step the player snaps onto the target and the target is cleared. Example:
            // speed 5 at a frame time of 0.02 gives a step of 0.1, so with 0.08 left the player
            // snaps instead of overshooting.
            if (to.magnitude <= step) { p.transform.position = walkTo[i].Value; walkTo[i] = null; return; }
            p.transform.rotation = Quaternion.LookRotation(to);
            p.transform.position += to.normalized * step;
        }

        /// <summary>
        /// Invariant culture makes "1.5" parse the same on any locale; bad text throws
        /// FormatException, which Run reports.
        /// </summary>
        static float F(string s) { return float.Parse(s, Inv); }

        /// <summary>Prints and runs one command; false on quit.</summary>
        public bool Run(string line)
        {
            // A null separator splits on any whitespace; blank lines and lines starting with # are
            // skipped without an echo.
            var a = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (a.Length == 0 || a[0].StartsWith("#")) return true;
            Console.WriteLine("> " + line.Trim());
            try
            {
                switch (a[0].ToLowerInvariant())
                {
                    case "quit": return false;
                    case "wait": Wait(F(a[1])); break;
                    case "press": case "hold": case "release":
                        // The key name is matched to the Key enum ignoring case, and an unknown
                        // name throws ArgumentException, which is reported below. One frame then
                        // runs so that updates see the press or release.
                        var k = Keyboard.current[(Key)Enum.Parse(typeof(Key), a[1], true)];
                        if (a[0] == "release") k.Release(); else k.Press(a[0] == "hold");
                        Wait(Engine.FrameTime);
                        break;
                    case "click": Mouse.current.leftButton.Press(false); Wait(Engine.FrameTime); break;
                    case "walk": walkTo[int.Parse(a[1])] = new Vector3(F(a[2]), 0f, F(a[3])); walkSpeed[int.Parse(a[1])] = F(a[4]); break;
                    case "stop": walkTo[int.Parse(a[1])] = null; break;
                    // Only the word on sets the flag; any other word clears it, as for inside
                    // below.
                    case "crouch": players[int.Parse(a[1])].isCrouching = a[2] == "on"; break;
                    case "inside": players[int.Parse(a[1])].isInsideFactory = a[2] == "on"; break;
                    case "look":
                        var lp = players[int.Parse(a[1])].transform;
                        var d = new Vector3(F(a[2]), 0f, F(a[3])) - lp.position; d.y = 0f;
                        lp.rotation = Quaternion.LookRotation(d);
                        break;
                    // hit i force acts only on the first moose found, through its first collision
                    // detector's mainScript. The direction runs from the hitter to the moose, and
                    // the hit sound is requested.
                    case "hit":
                        var hitter = players[int.Parse(a[1])];
                        var moose = Moose.FirstOrDefault();
                        if (moose == null) { Console.WriteLine("no moose"); break; }
                        var det = moose.GetComponentsInChildren<EnemyAICollisionDetect>()[0];
                        det.mainScript.HitEnemyOnLocalClient(int.Parse(a[2]), moose.transform.position - hitter.transform.position, hitter, true, -1);
                        break;
                    // Damage equal to current health brings health to 0, so the stub marks the
                    // player dead; a player who is already dead is left unchanged.
                    case "kill": var victim = players[int.Parse(a[1])]; victim.DamagePlayer(victim.health, false, true, CauseOfDeath.Unknown, 0, false, Vector3.zero); break;
                    case "enemy": Enemy(F(a[1]), F(a[2])); break;
                    case "ship":
                        // leave only sets leaving and clears landed, keeping inShipPhase as it is;
                        // orbit enters the ship phase; any other word lands the ship.
                        if (a[1] == "leave") { sor.shipIsLeaving = true; sor.shipHasLanded = false; }
                        else if (a[1] == "orbit") { sor.inShipPhase = true; sor.shipIsLeaving = false; }
                        else { sor.inShipPhase = false; sor.shipIsLeaving = false; sor.shipHasLanded = true; }
                        break;
                    case "role":
                        NetworkManager.Singleton.IsServer = NetworkManager.Singleton.IsHost = a[1] == "host";
                        break;
                    case "config":
                        // The key is matched ignoring case across all sections, and the first
                        // match wins; with no match, FirstOrDefault gives a default pair whose
                        // Value is null. The remaining words are joined by single spaces, or give
                        // an empty string.
                        var entry = plugin.Config.FirstOrDefault(kv => string.Equals(kv.Key.Key, a[1], StringComparison.OrdinalIgnoreCase)).Value;
                        if (entry == null) Console.WriteLine("no setting " + a[1]);
                        else entry.SetSerializedValue(a.Length > 2 ? string.Join(" ", a.Skip(2)) : "");
                        break;
                    case "status": Status(); break;
                    default: Console.WriteLine("unknown command " + a[0]); break;
                }
            }
            catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException)
            {
                Console.WriteLine("bad command: " + e.Message);
            }
            return true;
        }

        /// <summary>
        /// Makes a plain enemy with 10 HP at y 0, numbered in order of creation. Its trigger
        /// hitbox, 1.5 by 2 by 1.5 from the ground up, is on the plug-in's enemies layer, and its
        /// detector points back to the enemy. The enemy is listed for status but not in
        /// RoundManager.SpawnedEnemies.
        /// </summary>
        void Enemy(float x, float z)
        {
            var go = new GameObject("Enemy" + (enemies.Count + 1));
            go.transform.position = new Vector3(x, 0f, z);
            go.AddComponent<NetworkObject>().Spawn(true);
            var e = go.AddComponent<PlainEnemy>();
            e.enemyHP = 10;
            var hb = new GameObject("Hitbox") { layer = Plugin.EnemiesLayer };
            hb.transform.SetParent(go.transform, false);
            var col = hb.AddComponent<BoxCollider>();
            col.isTrigger = true;
            col.center = new Vector3(0f, 1f, 0f);
            col.size = new Vector3(1.5f, 2f, 1.5f);
            hb.AddComponent<EnemyAICollisionDetect>().mainScript = e;
            enemies.Add(e);
        }

        static string Name(PlayerControllerB p) { return p != null ? p.playerUsername : "-"; }

        void Status()
        {
            foreach (var r in Enemies.spawnableEnemies)
                Console.WriteLine("registered: " + r.enemy.enemyName + " " + r.spawnType + " rarity " + r.rarity
                    + (r.infoKeyword != null ? ", bestiary '" + r.infoKeyword.word + "'" : ""));
            var all = Moose;
            if (all.Length == 0) Console.WriteLine("no moose");
            for (int i = 0; i < all.Length; i++)
            {
                var m = all[i];
                int st = m.currentBehaviourStateIndex;
                // Takes the first clip name in MooseAssets.clips that the animation reports as
                // playing, or - when none is.
                string clip = MooseAssets.clips.Keys.FirstOrDefault(c => m.anim.IsPlaying(c)) ?? "-";
                // The tamer is the player whose client id equals tamerClientId; with no match it
                // prints as -.
                var tamer = players.FirstOrDefault(p => p.actualClientId == m.tamerClientId);
                var t = m.mountTrigger;
                Console.WriteLine("moose " + (i + 1) + ": pos " + m.transform.position + " state " + st + " " + MooseAI.StateNames[st]
                    + " HP " + m.enemyHP + (m.isEnemyDead ? " dead" : "") + (m.enraged ? " furious" : "") + " rider " + Name(m.Rider)
                    + " tamer " + Name(tamer) + " target " + Name(m.targetPlayer) + " clip " + clip
                    + " tip '" + (t.interactable ? t.hoverTip : t.disabledHoverTip) + "'");
            }
            foreach (var e in enemies)
                Console.WriteLine(e.name + ": pos " + e.transform.position + " HP " + e.enemyHP + (e.isEnemyDead ? " dead" : ""));
            foreach (var p in players)
                Console.WriteLine("player " + p.actualClientId + " " + p.playerUsername + ": pos " + p.transform.position
                    + " health " + p.health + (p.isPlayerDead ? " dead" : "") + (p.isCrouching ? " crouching" : ""));
        }
    }
}
