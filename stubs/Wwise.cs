// Stand-in for the sound engine: a posted event is just a new playing id, as much as the plug-in calls.
using UnityEngine;

public static class AkSoundEngine
{
    private static uint lastId;

    internal static uint PostEvent(string eventName, GameObject gameObject) => ++lastId;

    public static void StopPlayingID(uint playingId)
    {
    }
}

public static class AkBankManager
{
    public static void LoadBankAsync(string bankName)
    {
    }
}
