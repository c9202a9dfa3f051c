/*
 * Loads the plugin through a scripted test host with the given config text, then checks console
 * output, config values, enemy registrations and parsed model data. A second group presses the
 * spawn key under changing host state. Within one host, each Run call acts on the state the
 * earlier calls left, so the order of commands inside a test matters.
 */
using System.IO;
using System.Linq;
using LethalLib.Modules;
using Xunit;

namespace LethalMoose.Tests
{
    public class LoadAndSpawnTests
    {
        [Fact]
        public void Load_BindsConfigFile_RegistersEnemy_AndParsesModel()
        {
            // The config text sets Scale to 5, yet the assertion below expects 3, so the loaded
            // scale is not the raw config value; Health 7 is read back unchanged.
            using (var h = new Host("[Moose]\nScale = 5\nHealth = 7\n"))
            {
                Assert.Contains("LethalMoose 1.4.0 loaded: bull moose registered (6 animations).", h.Out);
                Assert.DoesNotContain("[Error", h.Out);
                Assert.Equal(7, Plugin.Cfg.Health.Value);
                Assert.Equal(3f, Plugin.Scale);
                // Keys absent from the input text, such as ChargeSpeed, must still be written to
                // the config file with their default values.
                Assert.Contains("ChargeSpeed = 5.6", File.ReadAllText("BepInEx/config/lethalmoose.bullmoose.cfg"));
                var reg = Enemies.spawnableEnemies;
                // Expects exactly two registrations in this order: the daytime pool at rarity 30,
                // then the outside pool at rarity 8.
                Assert.Equal(new[] { (Enemies.SpawnType.Daytime, 30), (Enemies.SpawnType.Outside, 8) }, reg.Select(r => (r.spawnType, r.rarity)));
                Assert.Equal("moose", reg[0].infoKeyword.word);
                // Only the first registration carries the bestiary keyword, so the moose gets a
                // single bestiary entry.
                Assert.Null(reg[1].infoKeyword);
                // The model data must yield these three bones in order, six animation clips (the
                // count the load message reports) and a jump travel curve ending above zero.
                Assert.Equal(new[] { "Root", "Spine2", "Head" }, MooseAssets.boneNames);
                Assert.Equal(6, MooseAssets.clips.Count);
                Assert.True(MooseAssets.jumpTravel.Last() > 0f);
            }
        }

        [Fact]
        public void Load_WithoutDaytimePool_GivesBestiaryToOutsidePool()
        {
            // With daytime rarity 0 no daytime registration is made, and the single outside
            // registration takes the keyword that a default load gives the daytime one.
            using (var h = new Host("[Spawning]\nDaytimeRarity = 0\n"))
            {
                var r = Enemies.spawnableEnemies.Single();
                Assert.Equal(Enemies.SpawnType.Outside, r.spawnType);
                Assert.Equal("moose", r.infoKeyword.word);
            }
        }

        [Fact]
        public void SpawnKey_SpawnsAMooseAheadOfTheHost_InWander()
        {
            using (var h = new Host())
            {
                h.Run("press f8", "wait 0.5");
                // The spawn point lies 11.2 units along z; a yaw of 180 degrees, compared to one
                // decimal place, faces the moose along negative z.
                Assert.Contains("Spawned a moose at (0.00, 0.00, 11.20)", h.Out);
                Assert.Contains("Bull moose spawned at", h.Out);
                Assert.Equal(MooseAI.Wander, h.Moose.currentBehaviourStateIndex);
                Assert.Equal(10, h.Moose.enemyHP);
                Assert.Equal(180f, h.Moose.transform.rotation.eulerAngles.y, 1);
            }
        }

        [Fact]
        public void SpawnKey_ErrorPaths()
        {
            using (var h = new Host())
            {
                // Rebinding the spawn key to F9 must make F8 do nothing.
                h.Run("config SpawnKey F9", "press f8", "wait 0.2");
                Assert.Empty(h.Round.Moose);
                // An unparseable key name must not fall back to F8.
                h.Run("config SpawnKey Banana", "press f8", "wait 0.2");
                Assert.Empty(h.Round.Moose);
                // A player inside the facility gets the land-and-go-outside tip instead of a
                // moose.
                h.Run("config SpawnKey F8", "inside 0 on", "press f8");
                Assert.Contains("TIP: LethalMoose / Land on a moon and go outside to spawn a moose.", h.Out);
                h.Run("inside 0 off", "role client", "press f8");
                Assert.Contains("Spawn key: only the host can spawn a moose.", h.Out);
                // In orbit the same tip appears again, so it is counted twice rather than just
                // found.
                h.Run("role host", "ship orbit", "press f8");
                Assert.Equal(2, h.Count("Land on a moon"));
                Assert.Empty(h.Round.Moose);
                // After landing, the rebound key spawns exactly one moose and logs no error.
                h.Run("ship land", "config SpawnKey F9", "press f9", "wait 0.2");
                Assert.Single(h.Round.Moose);
                Assert.DoesNotContain("[Error", h.Out);
            }
        }
    }
}
