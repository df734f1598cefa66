// Stand-in for the sound engine: sounds are plain records (an id per posted event), just what the plug-in calls.
using System.Collections.Generic;
using UnityEngine;

public static class AkSoundEngine
{
    private static readonly Dictionary<uint, string> posted = new Dictionary<uint, string>();
    private static readonly List<uint> stopped = new List<uint>();
    private static uint lastId;

    // Every posted event by its playing id, and the ids stopped, in order.
    public static IReadOnlyDictionary<uint, string> postedEvents => posted;
    public static IReadOnlyList<uint> stoppedIds => stopped;

    internal static uint PostEvent(string eventName, GameObject gameObject)
    {
        uint id = ++lastId;
        posted[id] = eventName;
        return id;
    }

    public static void StopPlayingID(uint playingId) => stopped.Add(playingId);
}

public static class AkBankManager
{
    private static readonly List<string> banks = new List<string>();

    public static IReadOnlyList<string> loadedBanks => banks;

    public static void LoadBankAsync(string bankName) => banks.Add(bankName);
}
