/*
 * Tests the Ear by running AI intervals and noises and then checking its animator bools, agent
 * speed, targets and the player's health. Every test builds the same scene in the constructor: the
 * plugin is loaded, the Ear is placed at the origin, and one player stands 2 away inside the
 * factory. Time is counted only in intervals, so each expected count below is a number of Tick
 * calls.
 */
using System.Linq;
using BigEar;
using GameNetcodeStuff;
using LethalLib.Modules;
using UnityEngine;
using Xunit;

// One class: the plugin and LethalLib keep static state, and xunit runs the tests of a class one at a time.
public class EarTests
{
    private readonly BigEarPlugin plugin;
    private readonly EarBehavior ear;
    private readonly PlayerControllerB player;

    // Loads the plugin as BepInEx does, takes the Ear it registered, and starts it beside a player 2 away.
    public EarTests()
    {
        // xunit creates a new instance for each test, so the plugin loads again and LethalLib's
        // static lists keep growing; Last() therefore takes this load's Ear.
        plugin = new GameObject().AddComponent<BigEarPlugin>();
        ear = Enemies.spawnableEnemies.Last().enemy.enemyPrefab.GetComponent<EarBehavior>();
        // A fresh round gives each test a player list holding only its own player; it must exist
        // before ear.Start.
        StartOfRound.Instance = new StartOfRound();
        player = new GameObject().AddComponent<PlayerControllerB>();
        player.isInsideFactory = true;
        // Distance 2 from the Ear at the origin lies within the stub's sight range of 20.
        player.transform.position = new Vector3(2, 0, 0);
        StartOfRound.Instance.allPlayerScripts.Add(player);
        ear.Start();
    }

    private void Tick(int intervals = 1)
    {
        for (int i = 0; i < intervals; i++) ear.DoAIInterval();
    }

    private void Noise(float loudness, int noiseID = 0)
    {
        // The noise comes from the Ear's own position, with zero repeats.
        ear.DetectNoise(ear.transform.position, loudness, 0, noiseID);
    }

    // Observes the player, then hears a noise of 7.
    private void Stun()
    {
        // The first tick lets the Ear observe the player, so the noise of 7 arrives while it is
        // observing.
        Tick();
        Noise(7);
        Tick();
    }

    private bool Trigger(string trigger)
    {
        return ear.GetComponentInChildren<Animator>().GetBool(trigger);
    }

    [Fact]
    public void LoadingRegistersThePrefabsAndTheEarWithItsBestiaryNode()
    {
        var registered = Enemies.spawnableEnemies.Last();
        var prefabs = NetworkPrefabs.prefabs;
        // The item prefab is registered just before the Ear's prefab, so they are the last two
        // network prefabs in that order.
        Assert.Same(plugin.assetBundle.LoadAsset<Item>("Assets/TestItem/EpicBall.asset").spawnPrefab, prefabs[prefabs.Count - 2]);
        Assert.Same(registered.enemy.enemyPrefab, prefabs.Last());
        Assert.Equal(10000, registered.rarity);
        Assert.Equal(Levels.LevelTypes.All, registered.spawnLevels);
        Assert.Equal(Enemies.SpawnType.Default, registered.spawnType);
        Assert.Equal("Ear", registered.terminalNode.creatureName);
        Assert.Equal(18, registered.terminalNode.creatureFileID);
        Assert.StartsWith("The Listenear resembles a large, Human ear", registered.terminalNode.displayText);
        Assert.Same(registered.enemy, ear.enemyType);
        Assert.Same(ear.AIRoutine, ear.currentSearch);
    }

    [Fact]
    public void RoamsThenObservesAPlayerInSight()
    {
        // At 25 the player is beyond the stub's sight range of 20, so the Ear keeps roaming.
        player.transform.position = new Vector3(25, 0, 0);
        Tick();
        Assert.True(Trigger("WalkTrigger"));
        Assert.Equal(3f, ear.agent.speed);
        Assert.True(ear.AIRoutine.inProgress);

        player.transform.position = new Vector3(2, 0, 0);
        Tick();
        Assert.True(Trigger("IdleTrigger"));
        Assert.False(Trigger("WalkTrigger"));
        Assert.Equal(0f, ear.agent.speed);
        Assert.Same(player, ear.targetPlayer);
        Assert.False(ear.AIRoutine.inProgress);
    }

    [Fact]
    public void ObservingANoiseOfOneOrAVoiceSendsItRushing()
    {
        Tick();
        // A loudness of 0.9 without a voice ID leaves the Ear idle; 0.1 with ID 75 makes it rush.
        Noise(0.9f);
        Tick();
        Assert.True(Trigger("IdleTrigger"));

        Noise(0.1f, 75);
        Tick();
        Assert.True(Trigger("RunTrigger"));
        Assert.Equal(7f, ear.agent.speed);
    }

    [Fact]
    public void RushingHitsEveryFourthIntervalAndWaitsTwentyForALostPlayer()
    {
        Tick();
        Noise(1);
        Tick();
        // After the rush starts, three intervals pass without a hit, and the fourth takes 100 down
        // to 94.
        Tick(3);
        Assert.Equal(100, player.health);
        Tick();
        Assert.Equal(94, player.health);

        player.transform.position = new Vector3(25, 0, 0);
        // Twenty intervals with the player out of sight keep it running; the twenty-first returns
        // it to walking.
        Tick(20);
        Assert.True(Trigger("RunTrigger"));
        Tick();
        Assert.True(Trigger("WalkTrigger"));
    }

    [Fact]
    public void ALoudNoiseStunsItForThreeSeconds()
    {
        Stun();
        Assert.True(Trigger("StunTrigger"));
        Assert.Equal(0f, ear.agent.speed);
        // Thirty intervals keep it stunned; the thirty-first ends the stun.
        Tick(30);
        Assert.True(Trigger("StunTrigger"));
        Tick();
        Assert.True(Trigger("WalkTrigger"));
    }

    [Fact]
    public void AnotherLoudNoiseWhileStunnedFleesToTheFarthestNode()
    {
        var far = new GameObject();
        far.transform.position = new Vector3(-10, 0, 0);
        ear.allAINodes.Add(far);
        // The second node sits at the origin, so the node at -10 is the farther one, 10 from the
        // Ear against 0.
        ear.allAINodes.Add(new GameObject());
        // A fixed seed makes any Random.Range call by the Ear give the same sequence on each run.
        Random.InitState(0);
        Stun();
        Noise(7);
        Tick();
        Assert.Same(far.transform, ear.targetNode);
        Assert.Equal(far.transform.position, ear.destination);
        Assert.Equal(9f, ear.agent.speed);
        Assert.False(ear.movingTowardsTargetPlayer);
        Tick(30);
        Assert.True(Trigger("RunTrigger"));
        Tick();
        Assert.True(Trigger("WalkTrigger"));
    }

    [Fact]
    public void AnotherLoudNoiseWhileStunnedWithNoNodeRushesInARageAndHitsViolently()
    {
        Stun();
        // No nodes were added, so the stub's farthest-node search returns null.
        Noise(7);
        Tick();
        Assert.True(Trigger("RunTrigger"));
        Assert.Equal(9f, ear.agent.speed);
        Assert.True(ear.movingTowardsTargetPlayer);
        Assert.Same(player, ear.targetPlayer);
        Tick(4);
        // Four intervals of rushing in a rage take health from 100 to 80, one hit of 20.
        Assert.Equal(80, player.health);

        // Outside the factory the player is skipped by GetClosestPlayer, so one tick sends the Ear
        // back to walking.
        player.isInsideFactory = false;
        Tick();
        Assert.True(Trigger("WalkTrigger"));
    }
}
