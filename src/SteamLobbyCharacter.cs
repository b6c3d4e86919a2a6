using Steamworks;

[System.Serializable]
public class SteamLobbyCharacter //used to sync with players when creating a lobby
{
    public ulong SteamPlayerId;
    public long HeroAssetId;
    public PlayerProfile.UnlockedCharacterData UnlockedHeroData;
}
