/*
 * Publishes the player's current activity to Steam rich presence. SetPresence maps a PresenceId to
 * a display token through GetSteamString and sets it under the steam_display key. Only when that
 * call succeeds does it also set the score key to the optional detail text.
 */
using UnityEngine;
using Steamworks;

public class RichPresenceManager : SingletonMonoBehaviour<RichPresenceManager>
{
    public void SetPresence (PresenceId id, string specificInfo = null)
    {
        string message = id.ToString();
        if (!string.IsNullOrEmpty(specificInfo))
        {
            message += " - " + specificInfo;
        }
        // steam
        if (SteamFriends.SetRichPresence("steam_display",GetSteamString(id, specificInfo)))
        {
            Debug.Log("rich presence success");
            // Score is written only when the display token was accepted and detail text exists.
            // With null or empty detail no call is made, so any score set earlier is not cleared
            // here.
            if (!string.IsNullOrEmpty(specificInfo))
                SteamFriends.SetRichPresence("score", specificInfo);
        }
        else
            Debug.Log("rich presence failed");
    }

    private string GetXboxPresenceString(PresenceId id)
    {
        return "menu";
    }

    private string GetPS4PresenceString(PresenceId id, string specificInfo = null)
    {
        return "";
    }
    private string GetSteamString(PresenceId id, string specificInfo = null)
    {
        switch (id)
        {
            case PresenceId.Loading:
                return "#Loading";
            case PresenceId.Menu:
                return "#Menu";
            case PresenceId.HeroCamp:
                return "#HeroCamp";
            case PresenceId.Creator:
                return "#Creator";
            case PresenceId.Quest:
                return "#Quest";
            // PresenceId values without a case yield an empty string, which SetPresence still
            // passes as the steam_display value.
            default:
                return "";
        }
    }
}
