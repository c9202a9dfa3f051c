// Stand-in for LethalLib (LethalLib.Modules), the library that registers network prefabs and
// enemies with the game: it keeps what is registered so the host can show it.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LethalLib.Modules
{
    public static class Levels
    {
        [Flags]
        public enum LevelTypes { None = 1, All = -1 }
    }

    public static class NetworkPrefabs
    {
        static GameObject holder;
        public static readonly List<GameObject> registered = new List<GameObject>();

        // A prefab lives under an inactive holder, so its scripts do not run until it is instantiated.
        public static GameObject CreateNetworkPrefab(string name)
        {
            if (!holder) { holder = new GameObject("NetworkPrefabs"); holder.SetActive(false); UnityEngine.Object.DontDestroyOnLoad(holder); }
            var prefab = new GameObject(name);
            prefab.hideFlags = HideFlags.HideAndDontSave;
            prefab.transform.SetParent(holder.transform, false);
            prefab.AddComponent<Unity.Netcode.NetworkObject>();
            registered.Add(prefab);
            return prefab;
        }
    }

    public static class Enemies
    {
        public enum SpawnType { Default, Daytime, Outside }

        public class SpawnableEnemy
        {
            public EnemyType enemy;
            public int rarity;
            public Levels.LevelTypes spawnLevels;
            public SpawnType spawnType;
            public TerminalNode terminalNode;
            public TerminalKeyword infoKeyword;
        }

        public static readonly List<SpawnableEnemy> spawnableEnemies = new List<SpawnableEnemy>();

        public static void RegisterEnemy(EnemyType enemy, int rarity, Levels.LevelTypes levelFlags, SpawnType spawnType, TerminalNode infoNode = null, TerminalKeyword infoKeyword = null)
        {
            spawnableEnemies.Add(new SpawnableEnemy { enemy = enemy, rarity = rarity, spawnLevels = levelFlags, spawnType = spawnType, terminalNode = infoNode, infoKeyword = infoKeyword });
        }
    }
}
