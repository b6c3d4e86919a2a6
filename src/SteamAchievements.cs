/*
 * Unlocks Steam achievements once the local user's stats have loaded. Start requests the stats,
 * and until the callback reports success for this user, UnlockAchievement only queues each id,
 * once. The callback then sets the flag and replays the queue through UnlockAchievement. That call
 * sets the achievement by its enum name and stores the stats after each success.
 */
using System.Collections.Generic;
using Steamworks;
using UnityEngine;

/// <summary>
/// Unlocks Steam achievements, named as the Achievement values. Steam accepts them only after the
/// user's stats have arrived, so earlier unlocks wait until then.
/// </summary>
public class SteamAchievements : SingletonMonoBehaviour<SteamAchievements>
{
    private readonly List<Achievement> PendingUnlocks = new List<Achievement>();
    private bool StatsReceived;

    private Callback<UserStatsReceived_t> UserStatsReceivedCallback;

    protected override void Awake()
    {
        base.Awake();
        UserStatsReceivedCallback = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
    }

    private void Start()
    {
        SteamUserStats.RequestCurrentStats();
    }

    protected override void OnDestroy()
    {
        UserStatsReceivedCallback.Dispose();
        base.OnDestroy();
    }

    public void UnlockAchievement(Achievement id)
    {
        if (!StatsReceived)
        {
            if (!PendingUnlocks.Contains(id))
            {
                PendingUnlocks.Add(id);
            }
            return;
        }

        if (SteamUserStats.SetAchievement(id.ToString()))
        {
            SteamUserStats.StoreStats();
        }
        else
        {
            Debug.LogWarning("Failed to unlock achievement " + id.ToString());
        }
    }

    private void OnUserStatsReceived(UserStatsReceived_t result)
    {
        // A failed result, or one for another user, leaves the queue waiting.
        if (result.m_eResult != EResult.k_EResultOK || result.m_steamIDUser != SteamUser.GetSteamID())
        {
            return;
        }

        StatsReceived = true;

        // The queue is copied and emptied first, so the replayed calls, which now see
        // StatsReceived set, walk a list that is not being changed.
        List<Achievement> pending = new List<Achievement>(PendingUnlocks);
        PendingUnlocks.Clear();
        for (int i = 0; i < pending.Count; i++)
        {
            UnlockAchievement(pending[i]);
        }
    }
}
