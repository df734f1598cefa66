// The start. It plays the loader's part (the plug-in created on a GameObject, so Awake runs as the
// loader runs it) and the game's part of starting a run with the registered survivor, then prints
// what came out. The first argument is the config folder; by default a folder beside the program.
using System;
using System.IO;
using System.Linq;
using BepInEx;
using R2API;
using RoR2;
using UnityEngine;
using Xenologist;

string configPath = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "config");
Paths.ConfigPath = configPath;
new GameObject("BepInEx_Manager").AddComponent<MainPlugin>();

// The game's part: a player master given the survivor's body, the body spawned, a few steps.
SurvivorDef survivor = ContentAddition.survivors.Single();
CharacterMaster master = new GameObject("PlayerMaster").AddComponent<CharacterMaster>();
master.teamIndex = TeamIndex.Player;
master.bodyPrefab = survivor.bodyPrefab;
CharacterBody body = master.SpawnBody(Vector3.zero, Quaternion.identity);
World.Step(5);

Console.WriteLine($"{LanguageAPI.GetString(body.baseNameToken)}, {LanguageAPI.GetString(body.subtitleNameToken)}");
SkillLocator skills = body.skillLocator;
foreach (var (slot, skill) in new[] { ("Primary", skills.primary), ("Secondary", skills.secondary), ("Utility", skills.utility), ("Special", skills.special) })
{
    Console.WriteLine($"{slot}: {LanguageAPI.GetString(skill.skillDef.skillNameToken)}");
    Console.WriteLine($"    {LanguageAPI.GetString(skill.skillDef.skillDescriptionToken)}");
}
Console.WriteLine("Config files:");
foreach (string file in Directory.GetFiles(Path.Combine(configPath, "Xenologist")).OrderBy(f => f))
{
    Console.WriteLine($"    {file}");
}
SampleTracker tracker = master.GetComponent<SampleTracker>();
Console.WriteLine($"Drone: {tracker.droneMaster.name}, body {tracker.droneMaster.GetBody().name}");
Console.WriteLine($"Samples: {string.Join(" ", tracker.sampleList)}");
