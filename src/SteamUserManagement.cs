/*
 * Caches each Steam user's persona name and medium avatar, keyed by the 64-bit Steam id. LoadUser
 * asks Steam for the user's information. If Steam already has it, the entry is built at once;
 * otherwise the id waits in PendingUsers until a persona-state change for it arrives. GetUser
 * returns the cached entry or starts that load, and the avatar textures made here are destroyed
 * with the component.
 */
using System.Collections.Generic;
using Steamworks;
using UnityEngine;

/// <summary>
/// Names and avatars of Steam users, loaded once per user and cached.
/// </summary>
public class SteamUserManagement : SingletonMonoBehaviour<SteamUserManagement>
{
    public class SteamUserData
    {
        public string PersonaName;
        public Texture2D MediumAvatar;
    }

    private readonly Dictionary<ulong, SteamUserData> Users = new Dictionary<ulong, SteamUserData>();
    /// <summary>
    /// Ids requested from Steam whose data has not yet arrived; an id is never in both this set and
    /// Users.
    /// </summary>
    private readonly HashSet<ulong> PendingUsers = new HashSet<ulong>();

    private Callback<PersonaStateChange_t> PersonaStateChangeCallback;

    protected override void Awake()
    {
        base.Awake();
        PersonaStateChangeCallback = Callback<PersonaStateChange_t>.Create(OnPersonaStateChange);
    }

    protected override void OnDestroy()
    {
        PersonaStateChangeCallback.Dispose();

        foreach (SteamUserData user in Users.Values)
        {
            if (user.MediumAvatar != null)
            {
                Destroy(user.MediumAvatar);
            }
        }
        Users.Clear();

        base.OnDestroy();
    }

    /// <summary>
    /// Returns null while the user is still loading; the load is started if it was not yet.
    /// </summary>
    public SteamUserData GetUser(CSteamID id)
    {
        SteamUserData user;
        if (Users.TryGetValue(id.m_SteamID, out user))
        {
            return user;
        }

        LoadUser(id);
        // Finds the entry only if LoadUser could build it at once; otherwise this returns null
        // until the persona callback fills it in.
        Users.TryGetValue(id.m_SteamID, out user);
        return user;
    }

    public void LoadUser(CSteamID id)
    {
        // Nil ids are never loaded, so GetUser keeps returning null for them; ids that are cached
        // or pending are not requested twice.
        if (id == CSteamID.Nil || Users.ContainsKey(id.m_SteamID) || PendingUsers.Contains(id.m_SteamID))
        {
            return;
        }

        if (SteamFriends.RequestUserInformation(id, false))
        {
            PendingUsers.Add(id.m_SteamID);
        }
        else
        {
            Users[id.m_SteamID] = CreateUserData(id);
        }
    }

    private void OnPersonaStateChange(PersonaStateChange_t change)
    {
        // Only the first change for a pending id builds the entry; changes for other users, or
        // later ones, are ignored, so a cached name is not refreshed.
        if (PendingUsers.Remove(change.m_ulSteamID))
        {
            CSteamID id = new CSteamID(change.m_ulSteamID);
            Users[id.m_SteamID] = CreateUserData(id);
        }
    }

    private SteamUserData CreateUserData(CSteamID id)
    {
        SteamUserData user = new SteamUserData();
        user.PersonaName = SteamFriends.GetFriendPersonaName(id);
        user.MediumAvatar = LoadAvatar(SteamFriends.GetMediumFriendAvatar(id));
        return user;
    }

    /// <summary>
    /// Steam hands the image over top row first; textures are stored bottom row first.
    /// </summary>
    private Texture2D LoadAvatar(int image)
    {
        uint width;
        uint height;
        if (image <= 0 || !SteamUtils.GetImageSize(image, out width, out height) || width == 0 || height == 0)
        {
            // An image handle of 0 or below, or an empty or unknown size, gives no avatar, so
            // MediumAvatar can be null.
            return null;
        }

        int rowSize = (int)width * 4;
        byte[] rgba = new byte[rowSize * (int)height];
        if (!SteamUtils.GetImageRGBA(image, rgba, rgba.Length))
        {
            return null;
        }

        byte[] flipped = new byte[rgba.Length];
        // Row y moves to row height-1-y: for a 64 by 64 avatar each row is 256 bytes, and row 0
        // lands at offset 63*256 = 16128.
        for (int y = 0; y < height; y++)
        {
            System.Array.Copy(rgba, y * rowSize, flipped, ((int)height - 1 - y) * rowSize, rowSize);
        }

        Texture2D texture = new Texture2D((int)width, (int)height, TextureFormat.RGBA32, false);
        texture.LoadRawTextureData(flipped);
        texture.Apply();
        return texture;
    }
}
