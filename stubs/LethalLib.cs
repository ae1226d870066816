// Replacement for LethalLib's registries: it keeps what a mod registers for the game to use.
using System.Collections.Generic;
using UnityEngine;

namespace LethalLib.Modules
{
    public static class NetworkPrefabs
    {
        public static List<GameObject> prefabs = new List<GameObject>();

        public static void RegisterNetworkPrefab(GameObject prefab)
        {
            prefabs.Add(prefab);
        }
    }

    public static class Utilities
    {
        // The stand-in engine has no audio mixer, so there is no mixer group to fix.
        public static void FixMixerGroups(GameObject prefab) { }
    }

    public static class Levels
    {
        public enum LevelTypes { All }
    }

    public static class Enemies
    {
        public enum SpawnType { Default }

        public class SpawnableEnemy
        {
            public EnemyType enemy;
            public int rarity;
            public Levels.LevelTypes spawnLevels;
            public SpawnType spawnType;
            public TerminalNode terminalNode;
        }

        // The enemies the game spawns from.
        public static List<SpawnableEnemy> spawnableEnemies = new List<SpawnableEnemy>();

        public static void RegisterEnemy(EnemyType enemy, int rarity, Levels.LevelTypes levelFlags, SpawnType spawnType, string[] spawnLevelOverrides, TerminalNode infoNode, TerminalKeyword infoKeyword)
        {
            // The stub drops spawnLevelOverrides and infoKeyword, which LethalLib keeps.
            spawnableEnemies.Add(new SpawnableEnemy { enemy = enemy, rarity = rarity, spawnLevels = levelFlags, spawnType = spawnType, terminalNode = infoNode });
        }
    }
}
