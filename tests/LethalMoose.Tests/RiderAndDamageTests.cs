/*
 * Checks what a ridden moose does: mounted rams against enemies and players, jumps and leaps,
 * following its tamer after dismounting, reactions to hits, death, and despawning when the ship
 * leaves or orbits. Most tests start from Ridden, which mounts the host player on a moose from
 * Host.Beside with E. Config text passed to the host toggles player damage from mounted rams,
 * permanent aggro on hit and state logging. Role and ship commands switch who acts as server and
 * where the ship is before state, health, position and console output are checked.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace LethalMoose.Tests
{
    public class RiderAndDamageTests
    {
        // A moose ridden by the host, standing still.
        static Host Ridden(string cfg = null, bool still = true)
        {
            // The still flag passes straight to Host.Beside; the tamed-follow check passes false.
            var h = Host.Beside(cfg, still);
            var m = h.Moose;
            h.Run("press e", "wait 1");
            // Asserting the mount here makes a failed mount show up in the helper rather than in a
            // later, less clear check.
            Assert.Equal(MooseAI.Mounted, m.currentBehaviourStateIndex);
            return h;
        }

        [Fact]
        public void MountedRam_HitsEnemyAheadOncePerSwing_AndSparesPlayers()
        {
            using (var h = Ridden())
            {
                var m = h.Moose.transform;
                // The enemy and player 1 share one spot 4.5 units ahead, so a single swing has
                // both in reach.
                var ahead = m.position + m.forward * 4.5f;
                // Invariant culture keeps coordinates in dot-decimal form for the enemy command.
                h.Run("enemy " + ahead.x.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + ahead.z.ToString(System.Globalization.CultureInfo.InvariantCulture));
                h.Round.players[1].transform.position = ahead;
                h.Run("click", "wait 0.3");
                Assert.Equal(MooseAI.MountedRam, h.Moose.currentBehaviourStateIndex);
                h.Run("wait 1.5");
                // Each swing costs the enemy 3 HP once, taking it to 7 and then to 4, while player
                // 1 on the same spot keeps full health.
                Assert.Equal(7, h.Round.enemies[0].enemyHP);
                Assert.Equal(MooseAI.Mounted, h.Moose.currentBehaviourStateIndex);
                h.Run("click", "wait 1.8");
                Assert.Equal(4, h.Round.enemies[0].enemyHP);
                Assert.Equal(100, h.Round.players[1].health);
            }
        }

        [Fact]
        public void MountedRam_HitsLocalPlayerOnlyWhenAllowed()
        {
            foreach (var allowed in new[] { false, true })
                using (var h = new Host("[Riding]\nMountedRamHitsPlayers = " + allowed + "\n"))
                {
                    // another client rides the moose; the host stands ahead of it
                    h.Run("press f8", "wait 0.1");
                    var m = h.Moose;
                    // Ownership passes to client 1 and the state is forced to MountedRam, so the
                    // host is struck by a ram it does not own.
                    m.ChangeOwnershipOfEnemy(1);
                    m.SwitchToBehaviourState(MooseAI.MountedRam);
                    h.Round.players[0].transform.position = m.transform.position + m.transform.forward * 4f;
                    h.Run("wait 1");
                    // When allowed, the host takes 40 damage (100 to 60); otherwise none.
                    Assert.Equal(allowed ? 60 : 100, h.Round.players[0].health);
                }
        }

        [Fact]
        public void Jump_StandingBelowLeapSpeed_LeapWhenRunning()
        {
            // LogStates is on so that the jump and leap distance lines reach the output.
            using (var h = Ridden("[Debug]\nLogStates = true\n"))
            {
                var start = h.Moose.transform.position;
                // A standing space press gives the short jump: airborne at 0.7 seconds, back to
                // Mounted a second later and over 2 units from the start.
                h.Run("press space", "wait 0.7");
                Assert.Equal(MooseAI.MountedJump, h.Moose.currentBehaviourStateIndex);
                Assert.True(h.Moose.transform.position.y > 0f);
                h.Run("wait 1");
                Assert.Equal(MooseAI.Mounted, h.Moose.currentBehaviourStateIndex);
                Assert.Contains("Jump covered", h.Out);
                Assert.True(Vector3.Distance(start, h.Moose.transform.position) > 2f);
                // Two seconds of W with shift reach leap speed, so space now starts a leap instead
                // of a jump.
                h.Run("hold w", "hold leftshift", "wait 2", "press space", "wait 0.1");
                Assert.Equal(MooseAI.MountedLeap, h.Moose.currentBehaviourStateIndex);
                h.Run("wait 1.5");
                Assert.Contains("Leap covered", h.Out);
                // getting off mid-jump puts the moose back on its agent, on the ground
                h.Run("release w", "release leftshift", "wait 1", "press space", "wait 0.7", "press e", "wait 1");
                Assert.Equal(MooseAI.Tamed, h.Moose.currentBehaviourStateIndex);
                Assert.True(h.Moose.agent.enabled);
                Assert.Equal(0f, h.Moose.transform.position.y);
            }
        }

        [Fact]
        public void TamedMoose_FollowsItsTamer()
        {
            using (var h = Ridden(null, false))
            {
                h.Run("wait 1", "press e", "wait 0.5");
                Assert.Equal(MooseAI.Tamed, h.Moose.currentBehaviourStateIndex);
                // The player walks to x 60 at 5 units per second (about 12 seconds); after 29
                // seconds the moose must trail them at 4 to 10.5 units.
                h.Run("walk 0 60 0 5", "wait 14", "wait 15");
                float d = Vector3.Distance(h.Round.players[0].transform.position, h.Moose.transform.position);
                Assert.InRange(d, 4f, 10.5f);
            }
        }

        [Fact]
        public void Hit_MakesItFurious_OrChargesTheHitter_OrIsIgnored()
        {
            using (var h = Ridden())
            {
                // A hit from player 0, the rider, changes nothing: the state stays Mounted and HP
                // stays 10.
                h.Run("hit 0 1", "wait 0.1");
                Assert.Equal(MooseAI.Mounted, h.Moose.currentBehaviourStateIndex);
                Assert.Equal(10, h.Moose.enemyHP);
                // A hit from player 1 costs 1 HP, names that player in the fury message, makes
                // them the target and throws the rider off.
                h.Run("hit 1 1", "wait 0.3");
                Assert.Contains("The moose is furious now (hit by Guest)", h.Out);
                Assert.Equal(9, h.Moose.enemyHP);
                Assert.Same(h.Round.players[1], h.Moose.targetPlayer);
                Assert.Contains("Got off the moose", h.Out);
            }
            using (var h = new Host("[Aggression]\nPermanentAggroWhenHit = false\n"))
            {
                // Without permanent aggro, an unridden moose hit by a player charges but is not
                // marked enraged.
                h.Run("press f8", "wait 0.2", "hit 1 1", "wait 0.1");
                Assert.Equal(MooseAI.Charge, h.Moose.currentBehaviourStateIndex);
                Assert.False(h.Moose.enraged);
            }
            using (var h = Ridden("[Aggression]\nPermanentAggroWhenHit = false\n"))
            {
                // A tamed moose with permanent aggro off still loses the HP but stays tamed.
                h.Run("wait 1", "press e", "wait 0.2", "hit 1 1", "wait 0.3");
                Assert.Equal(MooseAI.Tamed, h.Moose.currentBehaviourStateIndex);
                Assert.Equal(9, h.Moose.enemyHP);
            }
        }

        [Fact]
        public void Death_StopsTheAi()
        {
            using (var h = Ridden())
            {
                // Ten damage kills it; the rider must leave the interact animation, the body must
                // not move over five seconds even when E is pressed, and the mount trigger must be
                // disabled.
                h.Run("hit 1 10", "wait 2");
                var m = h.Moose;
                Assert.True(m.isEnemyDead);
                Assert.False(h.Round.players[0].inSpecialInteractAnimation);
                var at = m.transform.position;
                h.Run("press e", "wait 5");
                Assert.Equal(at, m.transform.position);
                Assert.False(m.mountTrigger.interactable);
            }
        }

        [Fact]
        public void Ship_LeavingEjectsRider_OrbitDespawnsOnServerOnly()
        {
            using (var h = Ridden())
            {
                // The ship leaving must eject the rider from the interact animation.
                h.Run("ship leave", "wait 0.2");
                Assert.Contains("Got off the moose", h.Out);
                Assert.False(h.Round.players[0].inSpecialInteractAnimation);
                // As a client, orbit leaves the moose in place; once the role is host again, the
                // despawn runs and removes it.
                h.Run("role client", "ship orbit", "wait 0.2");
                Assert.Single(h.Round.Moose);
                h.Run("role host", "wait 0.2");
                Assert.Contains("Ship is in orbit: despawning leftover moose", h.Out);
                Assert.Empty(h.Round.Moose);
            }
        }
    }
}
