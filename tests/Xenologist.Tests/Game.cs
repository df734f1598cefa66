using System;
using System.IO;
using BepInEx;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Xenologist.Tests
{
    /// <summary>
    /// The host's part for the tests: the plug-in loaded once, as the loader loads it, into a fresh
    /// config folder; bodies spawned on masters as the game spawns them. Each test starts from an
    /// empty world.
    /// </summary>
    public abstract class GameTest
    {
        public static readonly string ConfigPath = Path.Combine(Path.GetTempPath(), "xenologist-tests-" + Guid.NewGuid().ToString("N"));
        static bool loaded;

        protected GameTest()
        {
            if (!loaded)
            {
                loaded = true;
                AppDomain.CurrentDomain.ProcessExit += (sender, e) => Directory.Delete(ConfigPath, true);
                Paths.ConfigPath = ConfigPath;
                new GameObject("BepInEx_Manager").AddComponent<MainPlugin>();
            }
            World.Clear();
        }

        /// <summary>The survivor on a player master at the origin, facing +z, after its first step.</summary>
        protected static CharacterBody SpawnPlayer()
        {
            CharacterMaster master = new GameObject("PlayerMaster").AddComponent<CharacterMaster>();
            master.teamIndex = TeamIndex.Player;
            master.bodyPrefab = MainPlugin.characterPrefab;
            CharacterBody body = master.SpawnBody(Vector3.zero, Quaternion.identity);
            World.Step(1);
            return body;
        }

        /// <summary>A game monster (body with health, team, hurtbox and model; master with an AI).</summary>
        protected static CharacterBody SpawnMonster(Vector3 position, TeamIndex team = TeamIndex.Monster)
        {
            GameObject prefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Huntress/HuntressMonsterMaster.prefab").WaitForCompletion();
            CharacterMaster master = UnityEngine.Object.Instantiate(prefab).GetComponent<CharacterMaster>();
            master.teamIndex = team;
            return master.SpawnBody(position, Quaternion.identity);
        }

        /// <summary>Sets the ring of ten samples and recounts it, as collecting them would.</summary>
        protected static void SetSamples(CharacterBody body, params int[] ring)
        {
            XenoSampleBehaviour behaviour = body.GetComponent<XenoSampleBehaviour>();
            for (int i = 0; i < 10; i++)
            {
                behaviour.tracker.sampleList[i] = ring[i % ring.Length];
            }
            for (int i = 0; i < 9; i++)
            {
                behaviour.sampleCount[i] = behaviour.tracker.sampleList.FindAll(x => x == i).Count;
            }
        }
    }
}
