/*
 * Drives a custom enemy as a small state machine: the state delegate holds the current behaviour,
 * each SetMod method switches it and sets speed, collider trigger mode, target and animation, and
 * DoAIInterval runs the active behaviour once per AI tick. Noise reported through DetectNoise is
 * summed into currentNoiseHeard and cleared after each tick, so each state sees only what was
 * heard since the previous one. Roaming turns to observing once GetClosestPlayer(true) returns a
 * player. Observing turns to chasing on any noise and to stunned on a loud one, and a stunned
 * enemy may flee or start a harder chase. Sounds are loaded from the plugin's asset bundle each
 * time they play.
 */
using System.Collections.Generic;
using UnityEngine;
using GameNetcodeStuff;

public class EarBehavior : EnemyAI
{
    private const float CHANCE_IN_PERCENT_TO_ULTRA_AGGRO = 5f;          // chance to ultra aggro
    private const float MINIMUM_NOISE_LEVEL_TO_FLEE = 7f;               // minimum killing-noise intensity to recieve (used to flee because stunned)
    private const float MINIMUM_NOISE_LEVEL_TO_AGGRO = 1f;              // minimum noise intensity to recieve (used to aggro)
    /// <summary>
    /// Applied in DetectNoise only when the noise ID equals PLAYER_VOICE_ID, so a voice at loudness
    /// 0.2 counts as 2: enough to aggro (1) but not to stun (7).
    /// </summary>
    private const float PLAYER_VOICE_STRENGTH_MULTIPLICATOR = 10f;      // player voice multiplicator (industrial ear)
    private const int PLAYER_VOICE_ID = 75;                             // player voice id of noise (industrial ear)
    private const float CHASING_SPEED = 7f;                             // enemy normal chasing speed
    private const float ULTRA_VENERE_CHASING_SPEED = 9f;                // enemy venere chasing speed
    private const float ROAMING_SPEED = 3f;                             // enemy roaming speed
    private const float FLEEING_SPEED = 9f;                             // enemy fleeing speed
    private const float HIT_RANGE = 3f;                                 // enemy hit range
    private const int NORMAL_HIT_STRENGTH = 6;                          // enemy normal hit damage
    private const int VIOLENT_HIT_STRENGTH = 20;                        // enemy venere hit damage
    /// <summary>
    /// Compared against timeFleed, which grows by 0.1 per AI tick, so fleeing lasts about 30 ticks
    /// rather than a measured three seconds.
    /// </summary>
    private const float MAX_FLEEING_TIME = 3f;                          // needed time to flee before return to roaming
    private const float MAX_STUN_TIME = 3f;                             // needed time to be stunned before return to roaming
    /// <summary>
    /// Patience grows by 1 per tick while the chased player is out of reach, so this is a count of
    /// ticks, not seconds.
    /// </summary>
    private const float MAX_PATIENCE = 20f;                             // needed time to patient before go back to normal roaming if lost the trace
    /// <summary>
    /// The counter grows by 1 per roaming tick and the sound plays when it reaches 2, so footsteps
    /// play every third roaming tick.
    /// </summary>
    private const float SOFT_FOOTSTEP_INTERVAL = 2f;                    // enemy soft footstep sound effect interval value
    private const string RUN_TRIGGER = "RunTrigger";                    // animator running parameter state
    private const string WALK_TRIGGER = "WalkTrigger";                  // animator walking parameter state
    private const string IDLE_TRIGGER = "IdleTrigger";                  // animator idle parameter state
    private const string STUN_TRIGGER = "StunTrigger";                  // animator stunned parameter state
    private const string DEATH_TRIGGER = "DeathTrigger";                // animator death parameter state


    /// <summary>
    /// Public so the plugin can assign it as currentSearch on the prefab; SetModRoam and
    /// SetModObserve start and stop this same routine.
    /// </summary>
    public AISearchRoutine AIRoutine = new AISearchRoutine();

    /// <summary>
    /// Replaced in Start by the component added to the first child; the initial value is not used
    /// after that.
    /// </summary>
    private EnemyAICollisionDetect AICollisionDetect = new EnemyAICollisionDetect();

    /// <summary>
    /// Holds the current behaviour; only the SetMod methods assign it, and DoAIInterval invokes it,
    /// so it must be set before the first tick.
    /// </summary>
    private System.Action state;

    /// <summary>
    /// Each of these properties calls GetComponent on every access rather than caching the result.
    /// </summary>
    private Animator animator { get { return GetComponentInChildren<Animator>(); } }
    private CapsuleCollider collider { get { return GetComponent<CapsuleCollider>(); } }
    private AudioSource audioSource { get { return GetComponent<AudioSource>(); } }
    /// <summary>
    /// The number of in-range calls that TryHit skips before it deals damage; see TryHit for the
    /// count.
    /// </summary>
    private int HIT_INTERVAL = 3;
    private int currentHitInterval = 0;
    private float timeFleed = 0;
    private float timeStunned = 0;
    private float currentPatienceLevel = 0;
    private float softFootstepValue = 0;
    private float currentNoiseHeard = 0;
    private bool nearBoomBoxPlaying = false;

    /// <summary>
    /// Lists every animator bool that ChangeAnimationTrigger clears; a new state's bool must be
    /// added here or it will stay set.
    /// </summary>
    private List<string> triggerList { get { return new List<string>() { RUN_TRIGGER, IDLE_TRIGGER, STUN_TRIGGER, DEATH_TRIGGER, WALK_TRIGGER }; } }

    /// <summary>
    /// Sets up collision detection on the first child, then enters roaming; base.Start runs first
    /// because SetModRoam uses the agent and StartSearch.
    /// </summary>
    public override void Start()
    {
        base.Start();
        // Requires the prefab's first child to carry the collider that should report hits to this
        // script.
        AICollisionDetect = transform.GetChild(0).gameObject.AddComponent<EnemyAICollisionDetect>();
        AICollisionDetect.mainScript = this;
        AICollisionDetect.onlyCollideWhenGrounded = false;
        transform.GetChild(0).gameObject.layer = 19;
        SetModRoam();
        agent.enabled = true;
        // A very high acceleration lets speed changes made by the SetMod methods take effect
        // almost at once.
        agent.acceleration = 999999f;

    }

    /// <summary>
    /// One AI tick: log, run the base logic, run the current state, then clear the noise total so
    /// the next tick starts from zero.
    /// </summary>
    public override void DoAIInterval()
    {
        if (this.isEnemyDead) return;
        // Logs the distance from the eye to the closest player, the name of the current state
        // method and the noise total, on every tick that has a closest player.
        if (GetClosestPlayer() != null) BigEar.BigEarPlugin.mls.LogInfo("ladistansse : " + Vector3.Distance(this.eye.position, GetClosestPlayer().transform.position) + " " + state.Method.Name + " " + currentNoiseHeard);
        base.DoAIInterval();
        // Checked again after base.DoAIInterval, since the enemy can die or all players can die
        // before the state runs.
        if (isEnemyDead || StartOfRound.Instance.allPlayersDead) return;
        state();
        currentNoiseHeard = 0;
    }

    ////////  ////////  ////////  ////////  ////////  ////////  ////////  ////////  ////////  ////////  ////////  
    /*                                                                                                       *
    *                                              Roaming                                                   *
    *                                                                                                        */
    ////////  ////////  ////////  ////////  ////////  ////////  ////////  ////////  ////////  ////////  ////////  

    private void SetModRoam()
    {
        // Roaming moves at low speed with no target and plays the walk animation; the search
        // restarts from the current position each time.
        state = DoActionRoam;
        movingTowardsTargetPlayer = false;
        agent.speed = ROAMING_SPEED;
        collider.isTrigger = true;
        this.StartSearch(this.transform.position, AIRoutine);

        ChangeAnimationTrigger(WALK_TRIGGER);
    }



    private void DoActionRoam()
    {
        // softFootstepValue cycles 0, 1, 2, so the sound plays on the tick it reaches 2 and the
        // counter resets.
        if (this.softFootstepValue >= SOFT_FOOTSTEP_INTERVAL)
        {
            this.audioSource.PlayOneShot(BigEar.BigEarPlugin.instance.assetBundle.LoadAsset<AudioClip>("Assets/Ear/SoftWalk.mp3"));
            this.softFootstepValue = 0;
        }
        else this.softFootstepValue++;

        // Any player returned here stops roaming at once; SetModObserve stops the search and
        // freezes the enemy.
        PlayerControllerB player = GetClosestPlayer(true);
        if (player != null) SetModObserve(player);

    }
    ////////  ////////  ////////  ////////  ////////  ////////  ////////  ////////  ////////  ////////  ////////  
    /*                                                                                                       *
    *                                              Chasing                                                   *
    *                                                                                                        */
    ////////  ////////  ////////  ////////  ////////  ////////  ////////  ////////  ////////  ////////  ////////  

    private void SetModRushPlayer(PlayerControllerB playerToRush)
    {
        // Normal chase: the enemy locks onto the player with movingTowardsTargetPlayer at
        // CHASING_SPEED.
        state = DoActionRushPlayer;
        collider.isTrigger = true;
        this.targetNode = playerToRush.transform;
        this.targetPlayer = playerToRush;
        movingTowardsTargetPlayer = true;
        agent.speed = CHASING_SPEED;

        ChangeAnimationTrigger(RUN_TRIGGER);

    }

    /// <summary>
    /// Each tick checks whether the chased player is still the closest one found. If not, it waits
    /// up to MAX_PATIENCE ticks before it reacts. For example, with the target lost, ticks 1 to 20
    /// raise patience from 0 to 20 and return; on tick 21 patience is no longer below 20, so the
    /// method falls through, resets it and switches to roaming or to the new player.
    /// </summary>
    private void DoActionRushPlayer()
    {
        this.audioSource.PlayOneShot(BigEar.BigEarPlugin.instance.assetBundle.LoadAsset<AudioClip>("Assets/Ear/HardWalk.mp3"));

        var player = GetClosestPlayer(true);
        if (player == null || player != this.targetPlayer)
        {
            if (currentPatienceLevel < MAX_PATIENCE)
            {
                this.currentPatienceLevel++;
                return;
            }
        }
        // Reached when the target is found again, or when patience has run out; both reset the
        // count.
        this.currentPatienceLevel = 0;
        // Hits only the player found this tick, and only within HIT_RANGE of the eye; TryHit then
        // limits how often damage lands.
        if (player != null && Vector3.Distance(this.eye.position, player.transform.position) < HIT_RANGE) TryHit(player);
        if (player == null) SetModRoam();
        else if (player != this.targetPlayer) SetModRushPlayer(player);
        // Runs after any switch above, so a loud enough tick stuns the enemy even if it just
        // changed target or began roaming.
        if (this.currentNoiseHeard >= MINIMUM_NOISE_LEVEL_TO_FLEE) SetModStunned();
    }


    ////////  ////////  ////////  ////////  ////////  ////////  ////////  ////////  ////////  ////////  ////////  
    /*                                                                                                       *
    *                                            Ultra Venere                                                *
    *                                                                                                        */
    ////////  ////////  ////////  ////////  ////////  ////////  ////////  ////////  ////////  ////////  ////////  


    private void SetModRushUltraVenere(PlayerControllerB playerToRush)
    {

        // Enraged chase: same setup as SetModRushPlayer but faster, with a roar played once on
        // entry.
        this.audioSource.PlayOneShot(BigEar.BigEarPlugin.instance.assetBundle.LoadAsset<AudioClip>("Assets/Ear/RAOUUUUHH.mp3"));
        state = DoActionRushUltraVenere;
        collider.isTrigger = true;
        this.targetNode = playerToRush.transform;
        this.targetPlayer = playerToRush;
        movingTowardsTargetPlayer = true;
        agent.speed = ULTRA_VENERE_CHASING_SPEED;

        ChangeAnimationTrigger(RUN_TRIGGER);

    }

    /// <summary>
    /// Stays locked on targetPlayer with no patience or noise checks; it returns to roaming only
    /// when that player is no longer inside the factory.
    /// </summary>
    private void DoActionRushUltraVenere()
    {
        this.audioSource.PlayOneShot(BigEar.BigEarPlugin.instance.assetBundle.LoadAsset<AudioClip>("Assets/Ear/HardWalk.mp3"));
        // Violent hits go through the same TryHit counter, so they also land on every fourth
        // in-range tick, for 20 damage.
        if (!targetPlayer.isInsideFactory) SetModRoam();
        else if (Vector3.Distance(this.eye.position, targetPlayer.transform.position) < HIT_RANGE) TryHit(targetPlayer, true);
    }


    ////////  ////////  ////////  ////////  ////////  ////////  ////////  ////////  ////////  ////////  ////////  
    /*                                                                                                       *
    *                                            Fleeing                                                     *
    *                                                                                                        */
    ////////  ////////  ////////  ////////  ////////  ////////  ////////  ////////  ////////  ////////  ////////  

    private void SetModFlee(Transform fleeingPoint)
    {
        // timeFleed resets here, so each flee runs its full duration before DoActionFlee returns
        // to roaming.
        state = DoActionFlee;
        this.timeFleed = 0;
        collider.isTrigger = true;
        this.targetNode = fleeingPoint;
        // The destination is set once on entry; the enemy runs to that node with no player target.
        SetDestinationToPosition(targetNode.position);
        movingTowardsTargetPlayer = false;
        agent.speed = FLEEING_SPEED;

        ChangeAnimationTrigger(RUN_TRIGGER);

    }

    private void DoActionFlee()
    {
        this.audioSource.PlayOneShot(BigEar.BigEarPlugin.instance.assetBundle.LoadAsset<AudioClip>("Assets/Ear/SoftWalk.mp3"));
        // After about 30 ticks timeFleed passes MAX_FLEEING_TIME and the enemy roams again,
        // wherever it is.
        this.timeFleed += 0.1f;
        if (this.timeFleed > MAX_FLEEING_TIME) SetModRoam();
    }

    ////////  ////////  ////////  ////////  ////////  ////////  ////////  ////////  ////////  ////////  ////////  
    /*                                                                                                       *
    *                                            Observing                                                   *
    *                                                                                                        */
    ////////  ////////  ////////  ////////  ////////  ////////  ////////  ////////  ////////  ////////  ////////  

    private void SetModObserve(PlayerControllerB playerToObserve)
    {
        // Observing keeps a target but holds still, since speed is zero, and it is the only state
        // that stops the search routine.
        state = DoActionObserve;
        // Trigger mode is on in the moving states and off in the observing and stunned states.
        collider.isTrigger = false;
        this.StopSearch(AIRoutine);
        this.targetNode = playerToObserve.transform;
        this.targetPlayer = playerToObserve;
        movingTowardsTargetPlayer = true;
        agent.speed = 0;

        ChangeAnimationTrigger(IDLE_TRIGGER);
    }

    /// <summary>
    /// The noise total for this tick decides the outcome: 7 or more stuns the enemy, 1 to below 7
    /// starts a chase on the closest player, and less keeps it observing.
    /// </summary>
    private void DoActionObserve()
    {
        var player = GetClosestPlayer(true);
        // The noise checks below still run after a switch to roaming or to a new player, so a
        // noise heard on the same tick can override it.
        if (player == null) SetModRoam();
        else if (player != this.targetPlayer) SetModObserve(player);
        // Checked before the aggro test, because a noise of 7 or more also passes the aggro
        // threshold of 1.
        if (this.currentNoiseHeard >= MINIMUM_NOISE_LEVEL_TO_FLEE)
        {
            SetModStunned();
            return;
        }
        // Requires a player, since the enemy may have just switched to roaming with none in sight.
        if (this.currentNoiseHeard >= MINIMUM_NOISE_LEVEL_TO_AGGRO && player != null) SetModRushPlayer(player);
    }

    ////////  ////////  ////////  ////////  ////////  ////////  ////////  ////////  ////////  ////////  ////////  
    /*                                                                                                       *
    *                                              Stunned                                                   *
    *                                                                                                        */
    ////////  ////////  ////////  ////////  ////////  ////////  ////////  ////////  ////////  ////////  ////////  
    private void SetModStunned()
    {
        // Entering stun plays two sounds, halts the agent and resets the stun timer.
        state = DoActionStunned;
        this.audioSource.PlayOneShot(BigEar.BigEarPlugin.instance.assetBundle.LoadAsset<AudioClip>("Assets/Ear/Acouphene.mp3"));
        this.audioSource.PlayOneShot(BigEar.BigEarPlugin.instance.assetBundle.LoadAsset<AudioClip>("Assets/Ear/Grrr.mp3"));
        collider.isTrigger = false;
        this.timeStunned = 0;
        movingTowardsTargetPlayer = false;
        agent.speed = 0;

        ChangeAnimationTrigger(STUN_TRIGGER);
    }

    /// <summary>
    /// The stun lasts until timeStunned passes MAX_STUN_TIME, about 30 ticks. A further noise of 7
    /// or more, with a player present, ends it early by fleeing or by an enraged chase.
    /// </summary>
    private void DoActionStunned()
    {
        PlayerControllerB player = GetClosestPlayer();
        this.timeStunned += 0.1f;
        // No return follows, so a loud noise on the same tick can still replace the roaming state
        // set here.
        if (this.timeStunned > MAX_STUN_TIME) SetModRoam();
        if (this.currentNoiseHeard < MINIMUM_NOISE_LEVEL_TO_FLEE || player == null) return;
        // Picks the node farthest from the closest player to flee to.
        var fleeingPoint = ChooseFarthestNodeFromPosition(GetClosestPlayer().transform.position, true);
        // Random.Range with int bounds returns 1 to 100, so values 1 to 5 trigger the enraged
        // chase: a 5 percent chance. The chase also happens whenever no flee node is found.
        if (Random.Range(1,101) <= CHANCE_IN_PERCENT_TO_ULTRA_AGGRO || fleeingPoint == null) SetModRushUltraVenere(player);
        else SetModFlee(fleeingPoint);
    }

    ////////  ////////  ////////  ////////  ////////  ////////  ////////  ////////  ////////  ////////  ////////  
    /*                                                                                                       *
    *                                              Danse                                                     *
    *                                                                                                        */
    ////////  ////////  ////////  ////////  ////////  ////////  ////////  ////////  ////////  ////////  ////////  

    private void SetModDanse()
    {
        // Uses whatever targetNode the previous state left set, so it needs one before it is
        // entered.
        state = DoActionDanse;
        this.timeFleed = 0;
        collider.isTrigger = false;
        SetDestinationToPosition(targetNode.position);
        movingTowardsTargetPlayer = false;
        agent.speed = FLEEING_SPEED;
    }

    private void DoActionDanse()
    {
        // Leaves only when nearBoomBoxPlaying is false; otherwise it keeps the destination set on
        // entry.
        if (!nearBoomBoxPlaying) SetModRoam();
    }





    /// <summary>
    /// Clears every bool in triggerList and then sets one, so exactly one animation bool is true
    /// after each call.
    /// </summary>
    private void ChangeAnimationTrigger(string triggerToActivate)
    {
        foreach (var trigger in triggerList)
        {
            animator.SetBool(trigger, false);
        }
        animator.SetBool(triggerToActivate, true);
    }

    /// <summary>
    /// Rate-limits damage with a counter shared by both hit kinds. With HIT_INTERVAL 3, calls one
    /// to three raise currentHitInterval from 0 to 3 and return, and the fourth call deals damage
    /// and resets it, so one in four in-range calls hits.
    /// </summary>
    private void TryHit(PlayerControllerB playerToHit, bool isViolent = false)
    {
        if (HIT_INTERVAL > this.currentHitInterval)
        {
            this.currentHitInterval++;
            return;
        }
        this.currentHitInterval = 0;
        if (isViolent) playerToHit.DamagePlayer(VIOLENT_HIT_STRENGTH);
        else playerToHit.DamagePlayer(NORMAL_HIT_STRENGTH);
    }

    /// <summary>
    /// Voice noises are scaled before the base method sees them, so both use the boosted loudness.
    /// </summary>
    public override void DetectNoise(Vector3 noisePosition, float noiseLoudness, int timesPlayedInOneSpot = 0, int noiseID = 0)
    {
        if (noiseID == PLAYER_VOICE_ID) noiseLoudness *= PLAYER_VOICE_STRENGTH_MULTIPLICATOR;
        base.DetectNoise(noisePosition, noiseLoudness, timesPlayedInOneSpot, noiseID);
        // Adds up every noise heard during the tick; DoAIInterval clears the total after the state
        // has read it.
        currentNoiseHeard += noiseLoudness;
    }

}
