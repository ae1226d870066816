// Stand-in for Lethal Company's own classes that BigEar uses, the player controller among them. There is no
// navigation mesh: nothing moves by itself, the host places the players, and no walls block sight.
using System.Collections.Generic;
using System.Linq;
using GameNetcodeStuff;
using UnityEngine;
using UnityEngine.AI;

public class EnemyType : ScriptableObject
{
    public GameObject enemyPrefab;
}

public class Item : ScriptableObject
{
    public GameObject spawnPrefab;
}

public class TerminalNode : ScriptableObject
{
    public bool clearPreviousText;
    public string displayText;
    public int creatureFileID;
    public string creatureName;
    public int maxCharactersToType;
}

public class TerminalKeyword : ScriptableObject { }

public class AISearchRoutine
{
    public bool inProgress;
}

public class EnemyAICollisionDetect : MonoBehaviour
{
    public EnemyAI mainScript;
    public bool onlyCollideWhenGrounded;
}

public class StartOfRound : MonoBehaviour
{
    public static StartOfRound Instance;
    public bool allPlayersDead;
    public List<PlayerControllerB> allPlayerScripts = new List<PlayerControllerB>();
}

public class EnemyAI : MonoBehaviour
{
    // How far an enemy sees: the stand-in has no walls to block a line of sight.
    public const float sightRange = 20f;

    public EnemyType enemyType;
    public Transform eye;
    public NavMeshAgent agent;
    public bool isEnemyDead;
    public bool movingTowardsTargetPlayer;
    public PlayerControllerB targetPlayer;
    public Transform targetNode;
    public AISearchRoutine currentSearch;
    public Vector3 destination;
    public List<GameObject> allAINodes = new List<GameObject>();

    public virtual void Start()
    {
        agent = GetComponent<NavMeshAgent>();
    }

    public virtual void DoAIInterval()
    {
        if (movingTowardsTargetPlayer && targetPlayer != null) SetDestinationToPosition(targetPlayer.transform.position);
    }

    public virtual void DetectNoise(Vector3 noisePosition, float noiseLoudness, int timesPlayedInOneSpot = 0, int noiseID = 0) { }

    // The nearest living player inside the factory; with line of sight, only one within sightRange of the eye.
    public PlayerControllerB GetClosestPlayer(bool requireLineOfSight = false)
    {
        return StartOfRound.Instance.allPlayerScripts
            .Where(player => !player.isPlayerDead && player.isInsideFactory)
            .Where(player => !requireLineOfSight || Vector3.Distance(eye.position, player.transform.position) <= sightRange)
            .OrderBy(player => Vector3.Distance(transform.position, player.transform.position))
            .FirstOrDefault();
    }

    // The farthest AI node from the position, null when the level has none.
    public Transform ChooseFarthestNodeFromPosition(Vector3 position, bool avoidLineOfSight = false)
    {
        // avoidLineOfSight is ignored in this stub.
        return allAINodes.OrderByDescending(node => Vector3.Distance(position, node.transform.position)).FirstOrDefault()?.transform;
    }

    public void SetDestinationToPosition(Vector3 position)
    {
        destination = position;
    }

    public void StartSearch(Vector3 startOfSearch, AISearchRoutine newSearch)
    {
        // The stub only records the search and marks it in progress. startOfSearch is ignored and
        // no node is visited.
        currentSearch = newSearch;
        newSearch.inProgress = true;
    }

    public void StopSearch(AISearchRoutine search)
    {
        search.inProgress = false;
    }
}

namespace GameNetcodeStuff
{
    public class PlayerControllerB : MonoBehaviour
    {
        public int health = 100;
        public bool isPlayerDead;
        public bool isInsideFactory;

        public void DamagePlayer(int damageNumber)
        {
            health -= damageNumber;
            if (health > 0) return;
            health = 0;
            isPlayerDead = true;
        }
    }
}
