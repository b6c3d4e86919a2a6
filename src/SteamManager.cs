using Steamworks;
using UnityEngine;

/// <summary>
/// Starts Steam for the session and delivers its callbacks and call results once per frame.
/// </summary>
public class SteamManager : SingletonMonoBehaviour<SteamManager>
{
    /// <summary>
    /// The game's Steam app id; 0 takes the id of the running app.
    /// </summary>
    public uint AppId;

    public bool Initialized { get; private set; }

    protected override void Awake()
    {
        base.Awake();

        Initialized = SteamAPI.Init();
        if (!Initialized)
        {
            Debug.LogError("SteamAPI.Init() failed");
            return;
        }

        if (AppId == 0)
        {
            AppId = SteamUtils.GetAppID().m_AppId;
        }
    }

    private void Update()
    {
        if (Initialized)
        {
            SteamAPI.RunCallbacks();
        }
    }

    protected override void OnDestroy()
    {
        if (Initialized)
        {
            SteamAPI.Shutdown();
            Initialized = false;
        }

        base.OnDestroy();
    }
}
