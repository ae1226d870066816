// Does the hosts' part for BigEar: loads the plugin as BepInEx does, then starts the Ear it registered and
// drives it from standard input as the game does. The Ear stands at 0 0 0.
using System;
using System.Globalization;
using System.Linq;
using BepInEx;
using GameNetcodeStuff;
using LethalLib.Modules;
using UnityEngine;

// Runs BigEar outside the game from standard input. It first loads every type in the plugin's
// assembly that carries a BepInPlugin attribute by adding it as a component. It then takes the Ear
// from the last registered enemy, creates the round's shared state and starts the Ear. Each input
// line after that places players or AI nodes, makes a noise, or advances AI intervals. Player
// health is printed after each tick.
const string usage = "commands: player I X Y Z | leave I | node X Y Z | noise LOUDNESS [ID] | tick [N]";

foreach (var type in typeof(BigEar.BigEarPlugin).Assembly.GetTypes())
{
    var plugin = (BepInPlugin)Attribute.GetCustomAttribute(type, typeof(BepInPlugin));
    if (plugin == null) continue;
    Console.WriteLine("Loading [" + plugin.Name + " " + plugin.Version + "]");
    // The stub engine runs the new component's Awake inside AddComponent, so anything Awake
    // registers is in place before the Ear is looked up.
    new GameObject().AddComponent(type);
}

// Takes the most recently registered enemy; if none was registered, Last throws and the program
// ends.
var ear = Enemies.spawnableEnemies.Last().enemy.enemyPrefab.GetComponent<EarBehavior>();
StartOfRound.Instance = new StartOfRound();
// This aliases the round's own list, so players added below are the ones GetClosestPlayer
// searches; it must follow the line above.
var players = StartOfRound.Instance.allPlayerScripts;
ear.Start();

string line;
while ((line = Console.ReadLine()) != null)
{
    // Runs of spaces count as one separator, so "tick  3" still has two words.
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    Vector3 Position(int first) => new Vector3(Number(first), Number(first + 1), Number(first + 2));
    // Invariant culture means decimals use a dot, as in "0.5"; other text throws FormatException,
    // which prints usage.
    float Number(int index) => float.Parse(words[index], CultureInfo.InvariantCulture);
    try
    {
        switch (words.FirstOrDefault())
        {
            // For example, "player 2 1 0 0" with one player already present adds players 1 and 2;
            // player 1 stays outside the factory, and player 2 goes inside at (1, 0, 0).
            case "player" when words.Length == 5:
                int index = int.Parse(words[1]);
                while (players.Count <= index) players.Add(new GameObject().AddComponent<PlayerControllerB>());
                players[index].isInsideFactory = true;
                players[index].transform.position = Position(2);
                break;
            case "leave" when words.Length == 2:
                // An index past the list throws ArgumentOutOfRangeException, which prints usage.
                players[int.Parse(words[1])].isInsideFactory = false;
                break;
            case "node" when words.Length == 4:
                var node = new GameObject();
                node.transform.position = Position(1);
                ear.allAINodes.Add(node);
                break;
            case "noise" when words.Length == 2 || words.Length == 3:
                // The noise always comes from the Ear's own position with no repeats; its ID is 0
                // unless a third word gives one.
                ear.DetectNoise(ear.transform.position, Number(1), 0, words.Length == 3 ? int.Parse(words[2]) : 0);
                break;
            case "tick" when words.Length <= 2:
                // "tick" alone runs one interval; "tick 0" or a negative count runs none but still
                // prints health.
                for (int n = words.Length == 2 ? int.Parse(words[1]) : 1; n > 0; n--) ear.DoAIInterval();
                for (int i = 0; i < players.Count; i++) Console.WriteLine("player " + i + ": health " + players[i].health);
                break;
            default:
                Console.WriteLine(usage);
                break;
        }
    }
    catch (Exception e) when (e is FormatException || e is ArgumentOutOfRangeException)
    {
        // Bad numbers and out-of-range player indexes only print usage, and reading continues with
        // the next line.
        Console.WriteLine(usage);
    }
}
