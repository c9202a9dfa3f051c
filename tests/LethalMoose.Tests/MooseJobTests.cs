/*
 * Drives the moose's AI states (wander, charge, ram, mount, tamed) by spawning it with the spawn
 * key, moving players with scripted commands and reading the behaviour state index, target and
 * player health. Most tests start from Approach, which walks a player at a fresh moose, or from
 * Host.Beside, whose moose the host can mount straight away with E. Wait commands advance time, so
 * each asserted state depends on how long the waits before it ran.
 */
using System.Globalization;
using UnityEngine;
using Xunit;

namespace LethalMoose.Tests
{
    public class MooseJobTests
    {
        // Spawns a moose, then puts player p `dist` ahead of it and walks them at it.
        static Host Approach(int p, float dist, float speed, string cfg = null, bool crouch = false)
        {
            // The host is returned undisposed; callers own it and wrap it in using.
            var h = new Host(cfg);
            h.Run("press f8", "wait 0.3");
            var m = h.Moose.transform;
            // The start spot is dist units along the moose's facing, so the player begins in front
            // of it whatever its spawn yaw.
            var at = m.position + m.forward * dist;
            h.Round.players[p].transform.position = at;
            h.Run("crouch " + p + (crouch ? " on" : " off"));
            // Invariant culture keeps the decimal point a dot, so the walk command reads the same
            // under any locale; the trailing one-second wait is all the reaction time the moose
            // gets before the caller asserts.
            h.Run(string.Format(CultureInfo.InvariantCulture, "walk {0} {1} {2} {3}", p, m.position.x, m.position.z, speed), "wait 1");
            return h;
        }

        [Fact]
        public void Wander_WalksToAnOutsideNode_IdlesThere_ThenPicksAnother()
        {
            using (var h = new Host())
            {
                h.Run("press f8", "wait 0.5");
                var m = h.Moose;
                var node = m.destination;
                // The destination must be exactly one of the AI node positions and lie 8 to 45
                // units from the moose.
                Assert.Contains(m.allAINodes, n => n.transform.position == node);
                Assert.InRange(Vector3.Distance(m.transform.position, node), 8f, 45f);
                // Polls in one-second steps, up to 40, until the moose stops heading for its
                // destination, then gives 2 more seconds to settle.
                for (int i = 0; i < 40 && m.moveTowardsDestination; i++) h.Run("wait 1");
                h.Run("wait 2");
                Assert.InRange(Vector3.Distance(m.transform.position, node), 0f, 2.5f);
                Assert.True(m.anim.IsPlaying("Idle"));
                // After 20 more seconds a different node must have been picked.
                h.Run("wait 20");
                Assert.NotEqual(node, m.destination);
                Assert.Contains(m.allAINodes, n => n.transform.position == m.destination);
            }
        }

        [Fact]
        public void Charge_PlayerWalkingAtTheMoose_IsCharged()
        {
            using (var h = Approach(1, 10f, 6f))
            {
                // After one second of approach the moose may already have closed to a ram, so
                // either state passes.
                Assert.Contains(h.Moose.currentBehaviourStateIndex, new[] { MooseAI.Charge, MooseAI.Ram });
                Assert.Same(h.Round.players[1], h.Moose.targetPlayer);
            }
        }

        [Fact]
        public void Charge_NotDrawnByCrouchingOrDistantWalkers()
        {
            // Crouching prevents the charge at 10 units; a walker starting 25 units out at 5 units
            // per second is still about 20 away after the one-second wait.
            using (var h = Approach(1, 10f, 6f, null, true))
                Assert.Equal(MooseAI.Wander, h.Moose.currentBehaviourStateIndex);
            using (var h = Approach(1, 25f, 5f))
                Assert.Equal(MooseAI.Wander, h.Moose.currentBehaviourStateIndex);
        }

        [Fact]
        public void Charge_GivesUpBeyond35Units()
        {
            using (var h = Approach(1, 10f, 6f))
            {
                // The walk is stopped before the player is moved 60 units off, past the 35-unit
                // limit, after which the chase must end and the target clear.
                h.Run("stop 1");
                h.Round.players[1].transform.position = h.Moose.transform.position + new Vector3(0f, 0f, 60f);
                h.Run("wait 2");
                Assert.Equal(MooseAI.Wander, h.Moose.currentBehaviourStateIndex);
                Assert.Null(h.Moose.targetPlayer);
            }
        }

        [Fact]
        public void Ram_HitsTheLocalPlayer_ForRamDamage_UntilDead()
        {
            using (var h = Approach(0, 10f, 6f))
            {
                // Player 0 is the local player; each ram costs 40, so health must be 100 minus a
                // multiple of 40 (60 after one ram, 20 after two), and once the player is dead the
                // moose returns to wander.
                h.Run("stop 0", "wait 1.5");
                var p = h.Round.players[0];
                Assert.True(p.health < 100 && (100 - p.health) % 40 == 0);
                h.Run("wait 20");
                Assert.True(p.isPlayerDead);
                Assert.Equal(MooseAI.Wander, h.Moose.currentBehaviourStateIndex);
            }
        }

        [Fact]
        public void Ram_StopsChasingAfterFourRams()
        {
            // With ram damage 1, health of 96 shows that exactly four rams landed before the moose
            // went back to wander, polled in half-second steps for up to 10 seconds.
            using (var h = Approach(0, 10f, 6f, "[Aggression]\nRamDamage = 1\n"))
            {
                h.Run("stop 0");
                for (int i = 0; i < 20 && h.Moose.currentBehaviourStateIndex != MooseAI.Wander; i++) h.Run("wait 0.5");
                Assert.Equal(96, h.Round.players[0].health);
                Assert.Equal(MooseAI.Wander, h.Moose.currentBehaviourStateIndex);
            }
        }

        [Fact]
        public void Mount_Ride_Dismount()
        {
            using (var h = Host.Beside())
            {
                h.Run("press e", "wait 0.5");
                var m = h.Moose;
                Assert.Contains("Riding started (I own the moose)", h.Out);
                Assert.Contains("TIP: Riding the moose", h.Out);
                Assert.Equal(MooseAI.Mounted, m.currentBehaviourStateIndex);
                Assert.True(m.tamed);
                var start = m.transform.position;
                // Holding W for two seconds must carry the moose over 3 units while the rider
                // stays within 0.1 of the seat transform.
                h.Run("hold w", "wait 2", "release w");
                Assert.True(Vector3.Distance(start, m.transform.position) > 3f);
                Assert.True(Vector3.Distance(h.Round.players[0].transform.position, m.seat.position) < 0.1f);
                h.Run("wait 1", "press e", "wait 0.2");
                Assert.Contains("Got off the moose", h.Out);
                Assert.Equal(MooseAI.Tamed, m.currentBehaviourStateIndex);
                // An E press right after dismounting must not remount; only once the player is
                // turned to face the moose and 1.2 seconds pass does E mount again.
                h.Run("press e", "wait 0.2");
                Assert.Equal(MooseAI.Tamed, m.currentBehaviourStateIndex);
                var pl = h.Round.players[0].transform;
                pl.rotation = Quaternion.LookRotation(m.transform.position - pl.position);
                h.Run("wait 1.2", "press e", "wait 0.3");
                Assert.Equal(MooseAI.Mounted, m.currentBehaviourStateIndex);
                // While mounted, the mount trigger's hover tip offers riding with E.
                Assert.Equal("Ride moose : [E]", m.mountTrigger.hoverTip);
            }
        }

        [Fact]
        public void Mount_RefusedWhenFurious_AndFreedWhenRiderDies()
        {
            using (var h = Host.Beside())
            {
                // A hit from another player makes the moose furious, which blocks mounting and
                // shows the furious disabled hover tip.
                h.Run("hit 1 1", "wait 0.1", "press e", "wait 0.3");
                Assert.NotEqual(MooseAI.Mounted, h.Moose.currentBehaviourStateIndex);
                Assert.Equal("It's furious!", h.Moose.mountTrigger.disabledHoverTip);
            }
            using (var h = Host.Beside())
            {
                // Killing the rider must leave the moose tamed, not mounted.
                h.Run("press e", "wait 2", "kill 0", "wait 2");
                Assert.Contains("Rider is gone, the moose is free (tamed)", h.Out);
                Assert.Equal(MooseAI.Tamed, h.Moose.currentBehaviourStateIndex);
            }
        }
    }
}
