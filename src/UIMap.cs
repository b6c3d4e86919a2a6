/*
 * One entry in the creator maps list. Initialize shows the map name and, if one exists, a .jpg
 * screenshot stored beside its world file. Edit opens the map in the creator, Play starts a test
 * game with three random heroes, and Delete asks the creator screen for confirmation.
 */
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIMap : MonoBehaviour
{
    public TMP_Text Title;
    public RawImage ScreenshotRawImageRef;

    [Header("Debug")]
    public Texture2D Screenshot;


    public void Initialize(string name)
    {
        this.Title.text = name;

        var filepath = PlayerProfile.GetWorldFile(name);
        // The screenshot shares the world file's path, with its extension swapped for .jpg.
        filepath = Path.ChangeExtension(filepath, ".jpg");
        if (File.Exists(filepath))
        {
            byte[] fileData = File.ReadAllBytes(filepath);
            // The 2x2 size is only a placeholder; LoadImage resizes the texture to match the
            // image.
            Screenshot = new Texture2D(2, 2);
            Screenshot.LoadImage(fileData);
            this.ScreenshotRawImageRef.texture = Screenshot;
        }
    }

    public void Edit()
    {
        // Deactivate "ESC" key to avoid closing the UI
        SingletonMonoBehaviour<MainMenuInputKeyboardMouse>.Instance.IgnoreKeyboardInputCounter++;

        // Play audio
        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectAcceptClip);

        // Load level data
        PlayerProfile.ActiveLevelCreatorName = Title.text;

        // Start the game
        SingletonMonoBehaviour<SceneLoader>.Instance.LoadCreatorFromMenu();
    }

    public void Play()
    {
        // Play audio
        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectAcceptClip);

        // Load game data
        PlayerProfile.ActiveLevelBytes = AbstractStorage.FileToByteArray(PlayerProfile.GetWorldFile(this.Title.text));
        // Records the creator as the scene the game was started from.
        PlayerProfile.PreviousScene = PlayerProfile.SceneId.Creator;

        // Create profile
        SingletonMonoBehaviour<PlayerProfile>.Instance.NewProfile(99);

        // Add characters
        List<AssetId> availableHeroArray = new List<AssetId>();
        availableHeroArray.Add(PrefabLibrary.BarbarianId);
        availableHeroArray.Add(PrefabLibrary.DwarfId);
        availableHeroArray.Add(PrefabLibrary.WizardId);
        availableHeroArray.Add(PrefabLibrary.ArcherId);
        availableHeroArray.Add(PrefabLibrary.LancerId);
        availableHeroArray.Add(PrefabLibrary.KnightId);
        availableHeroArray.Add(PrefabLibrary.FireMageId);
        availableHeroArray.Add(PrefabLibrary.SavagerId);
        availableHeroArray.Add(PrefabLibrary.LadyId);
        availableHeroArray.Add(PrefabLibrary.PrinceId);

        // Picks three distinct heroes from the ten ids, since each pick removes its id. With
        // indices 4, 4 and 0, the picks are the 5th, 6th and 1st ids of the starting list.
        for (int i = 0; i < 3; i++)
        {
            var selection = new HeroCamp.StartingHeroData();
            var rng = RNG.Next(0, availableHeroArray.Count);

            // HeroCamp.SelectedStartingHeroes must have at least three slots.
            HeroCamp.SelectedStartingHeroes[i] = selection;

            {
                var heroData = new PlayerProfile.UnlockedCharacterData();
                heroData.Asset_Id = availableHeroArray[rng];
                // Each hero starts with one healing potion.
                heroData.Potions.Add(PrefabLibrary.HealingPotionId);
                selection.HeroData = heroData;
            }
            availableHeroArray.RemoveAt(rng);
        }

        // Start the game
        SingletonMonoBehaviour<SceneLoader>.Instance.LoadGameFromMenu();
    }

    public void Delete()
    {
        // Passes the map name to the creator screen's confirmation popup rather than deleting
        // anything here.
        UICreatorMaps.Instance.OpenConfirmDeletePopUp(this.Title.text);
    }
}
