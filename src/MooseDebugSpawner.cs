/*
 * Lets the host spawn a moose for testing by pressing a key set in the plugin config. Each frame,
 * Update re-parses the configured key name only when the string changes, then checks for the key
 * press. It also requires that the local player is the server and is outside on a landed moon. It
 * then spawns the moose 8 × Plugin.Scale units ahead of the player, snapped to the navmesh and
 * turned to face the player.
 */
using System;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem;
using Unity.Netcode;

namespace LethalMoose
{
    public class MooseDebugSpawner : MonoBehaviour
    {
        /// <summary>
        /// Key.None, which results from an empty or unparsable name, disables spawning.
        /// </summary>
        Key key;
        string keyName;

        void Update()
        {
            // Errors are logged rather than thrown, so one failure does not stop later key presses
            // from working.
            try
            {
                string want = Plugin.Cfg.SpawnKey.Value;
                if (want != keyName)
                {
                    keyName = want;
                    key = Key.None;
                    Key k;
                    if (!string.IsNullOrEmpty(want) && Enum.TryParse(want.Trim(), true, out k)) key = k;
                }
                if (key == Key.None || Keyboard.current == null || !Keyboard.current[key].wasPressedThisFrame) return;
                var nm = NetworkManager.Singleton;
                var rm = RoundManager.Instance;
                var sor = StartOfRound.Instance;
                var pl = GameNetworkManager.Instance != null ? GameNetworkManager.Instance.localPlayerController : null;
                if (nm == null || !nm.IsServer || rm == null || sor == null || pl == null)
                { Plugin.Log.LogInfo("Spawn key: only the host can spawn a moose."); return; }
                if (sor.inShipPhase || pl.isInsideFactory)
                { HUDManager.Instance.DisplayTip("LethalMoose", "Land on a moon and go outside to spawn a moose.", false, false, string.Empty); return; }
                Vector3 spawnPos = pl.transform.position + pl.transform.forward * (8f * Plugin.Scale);
                NavMeshHit hit;
                // Searches up to 10 units across all navmesh areas; with no hit, the unsnapped
                // point is used.
                if (NavMesh.SamplePosition(spawnPos, out hit, 10f, -1)) spawnPos = hit.position;
                var lookRot = Quaternion.LookRotation(pl.transform.position - spawnPos);
                rm.SpawnEnemyGameObject(spawnPos, lookRot.eulerAngles.y, -1, Plugin.enemyType);
                Plugin.Log.LogInfo("Spawned a moose at " + spawnPos);
            }
            catch (Exception e) { Plugin.Log.LogError("Spawn key: " + e); }
        }
    }
}
