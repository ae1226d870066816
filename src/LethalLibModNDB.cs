/*
 * Loads the mod's asset bundle when the BepInEx plugin starts and registers a network item and the
 * Ear enemy through LethalLib. The bundle and a log source are exposed through static fields that
 * EarBehavior reads at run time. EarBehavior is attached to the enemy prefab here and given its
 * search routine, enemy type and eye, and a bestiary terminal entry is built for it before
 * registration.
 */
using BepInEx;
using BepInEx.Logging;
using LethalLib.Modules;
using System.IO;
using System.Reflection;
using UnityEngine;
using static LethalLib.Modules.Levels;

namespace BigEar
{
    [BepInPlugin(modGUID, modName, modVersion)]
    public class BigEarPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// EarBehavior reaches the asset bundle through this; only the first plugin instance to
        /// wake is kept.
        /// </summary>
        public static BigEarPlugin instance;
        private const string modGUID = "Branodex.BigEar";
        private const string modName = "BigEar";
        private const string modVersion = "1.0.0.0";
        public static ManualLogSource mls;

        public static AudioClip WalkSound;

        public AssetBundle assetBundle;

        private string assetDir
        {
            get
            {
                // The bundle file must sit in the same folder as the plugin assembly.
                return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "epicball");
            }
        }

        void Awake()
        {
            if (instance == null) instance = this;
            assetBundle = AssetBundle.LoadFromFile(assetDir);
            // mls is assigned only here, so EarBehavior's logging depends on this Awake having
            // run.
            mls = BepInEx.Logging.Logger.CreateLogSource(modGUID);
            Item item = assetBundle.LoadAsset<Item>("Assets/TestItem/EpicBall.asset");
            NetworkPrefabs.RegisterNetworkPrefab(item.spawnPrefab);
            Utilities.FixMixerGroups(item.spawnPrefab);

            EnemyType Ear = assetBundle.LoadAsset<EnemyType>("Assets/Ear/Ear.asset");
            // The behaviour is added to the prefab itself, so every spawned enemy gets a copy with
            // these assignments.
            EarBehavior script = Ear.enemyPrefab.AddComponent<EarBehavior>();
            script.currentSearch = script.AIRoutine;
            script.enemyType = Ear;
            // The eye is the root transform, so all of EarBehavior's distance checks measure from
            // the body's origin.
            script.eye = script.transform;

            NetworkPrefabs.RegisterNetworkPrefab(Ear.enemyPrefab);
            Utilities.FixMixerGroups(Ear.enemyPrefab);

            // Builds the terminal bestiary entry passed to RegisterEnemy below.
            TerminalNode node = ScriptableObject.CreateInstance<TerminalNode>();

            node.name = "Ear";
            node.clearPreviousText = true;
            node.displayText = "The Listenear resembles a large, Human ear, with two legs attached to each sides of it's body. An eye replaces the hole where you'd typically find an ear-drum, if you were to decide to base it on human anatomy. Similarly to the Coil-Heads, no extensive researches have been done on this rare biological incoherence, due to it's extreme sensitivity to any kind of sounds. Its legs seems to be partially made of non-biological matter, especially their feets, which doesn't seem to be made of any skin, flesh, or other anatomical structures that would characterize any other living organisms, prompting us to think that it is, at least partially, human made. \r\nIt is believed that it makes them immune to Hydrodere, since this specie cannot have access to the biological parts of the Listenear with those.\r\n\r\nIts sensitivity to sound can be detrimental, as it seems to be quite in pain when any sound sources are too loud for its standards. It is believed that, unlike the Coil-Head's probable use for war, it could have been looking to be for a more defensive purpose.  Exercising with caution is reccomended, and using sound is deemed as a risky solution.";
            node.creatureFileID = 18;
            node.creatureName = "Ear";
            node.maxCharactersToType = 35;

            // Registers the enemy with a spawn weight of 10000 on all level types, with no level
            // overrides and the node above as its terminal entry.
            Enemies.RegisterEnemy(Ear, 10000, LevelTypes.All, Enemies.SpawnType.Default, new string[0], node, null);
            mls.LogInfo("THE EAR MOD IS WORKING !! ! ! !! ! ! !");
        }
    }
}
