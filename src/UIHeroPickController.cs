/*
 * Drives the row of hero icons on a hero-pick screen, where child i of HeroIconsRoot shows hero i
 * from the prefab library. Populate records each child's resting anchored position, and
 * AnimateIcons later tweens icons into those positions, so Populate must have run for the current
 * child count first. InitializeHeroIcons binds heroes to icons and marks heroes the active profile
 * has not unlocked as Unclickable. Selection, wraparound navigation and counting all read that
 * icon state. CheckSlots shows an exclamation mark on unlocked heroes that have a free slot and an
 * unequipped item for one shop category.
 */
using System.Collections.Generic;
using DG.Tweening;
using NaughtyAttributes;
using UnityEngine;

public class UIHeroPickController : MonoBehaviour
{
    /// <summary>
    /// Its children are the icon slots, matched by index to
    /// PrefabLibrary.Instance.AllAvailablePlayerCharacters.
    /// </summary>
    public Transform HeroIconsRoot;
    
    [Header("Debug")]
    public AssetId CurrentSelectedHero;
    public int CurrentSelectedHeroIndex;
    /// <summary>
    /// Resting anchored position of each child, in child order, captured by Populate and used as
    /// tween targets.
    /// </summary>
    public Vector2[] VisiblePositions;

    /// <summary>
    /// NaughtyAttributes shows this as an inspector button, so the current layout can be captured
    /// in the editor.
    /// </summary>
    [Button]
    private void Populate()
    {
        // Replaces any earlier array, so its length always matches the child count at the time of
        // capture.
        VisiblePositions = new Vector2[HeroIconsRoot.childCount];
        for (int i = 0; i < HeroIconsRoot.childCount; i++)
        {
            VisiblePositions[i] = HeroIconsRoot.GetChild(i).GetComponent<RectTransform>().anchoredPosition;
        }
    }

    public void AnimateIcons()
    {
        for (int i = 0; i < HeroIconsRoot.childCount; i++)
        {
            // Each icon starts 700 units below its resting spot; a resting position of (120, 40)
            // starts from (120, -660).
            Vector2 _from = VisiblePositions[i] + (Vector2.down * 700f);
            // Even-indexed icons overshoot slightly with OutBack, and odd-indexed ones settle with
            // OutCubic, which staggers the look.
            Ease _easeType = i % 2 == 0 ? Ease.OutBack : Ease.OutCubic;
            
            // Passing true to From moves the icon to its start position at once, so it waits
            // off-screen during its delay. The delay of i * 0.1 makes icon 4 start at 0.4s and
            // land at 0.9s. SetId lets InitializeHeroIcons kill these tweens by this component's
            // instance id.
            HeroIconsRoot.GetChild(i).GetComponent<RectTransform>().DOAnchorPos(VisiblePositions[i], 0.5f)
                .SetDelay(i * 0.1f).From(_from, true).SetEase(_easeType).SetId(GetInstanceID());
        }
    }
    
    public void InitializeHeroIcons()
    {
        // Stops running intro tweens before the icons are hidden and reassigned, so no tween keeps
        // moving a slot being reconfigured.
        if (DOTween.IsTweening(GetInstanceID()))
        {
            DOTween.Kill(GetInstanceID());
        }
        
        //deactivate all first
        for (int i = 0; i < HeroIconsRoot.childCount; i++)
        {
            // Hiding every slot first leaves any slots beyond the hero count inactive.
            HeroIconsRoot.GetChild(i).gameObject.SetActive(false);
        }
        
        GameObject[] _heroes = PrefabLibrary.Instance.AllAvailablePlayerCharacters;
        List<GameObject> _locked = new List<GameObject>();
        List<GameObject> _unlocked = new List<GameObject>();
        for (int i = 0; i < _heroes.Length; i++)
        {
            // A null result from FindUnlockedHeroData means the profile has not unlocked this
            // hero.
            if (PlayerProfile.Instance.ActiveProfile.FindUnlockedHeroData(_heroes[i].GetComponent<GlobalAssetId>().Id) == null)
            {
                _locked.Add(_heroes[i]);
            }
            else
            {
                _unlocked.Add(_heroes[i]);
            }
        }

        List<GameObject> _order = new List<GameObject>();
        // The order is the library order, so the root needs at least as many children as there are
        // heroes, because GetChild(i) is called for each one.
        _order.AddRange(_heroes);
        
        //activate the specific number of icons
        for (int i = 0; i < _order.Count; i++)
        {
            HeroIconsRoot.GetChild(i).gameObject.SetActive(true);
            UIHeroIcon _anIcon = HeroIconsRoot.GetChild(i).GetComponent<UIHeroIcon>();
            _anIcon.Initialize(_order[i]);

            if (_locked.Contains(_order[i]))
            {
                // Only locked heroes get a state here; Unclickable makes navigation and
                // SelectableHeroesCount skip them.
                _anIcon.SetState(UISelectable.State.Unclickable);
            }
        }
    }

    /// <param name="slotType">
    /// 0 -> potion
    /// 1 -> heroCard
    /// 2 -> equipment
    /// 3 -> rune
    /// </param>
    public void CheckSlots(ShopItemType slotType)
    {
        // For each unlocked hero, this compares slot capacity with equipped count and counts owned
        // items that are not yet equipped.
        GameObject[] _heroes = PrefabLibrary.Instance.AllAvailablePlayerCharacters;
        List<GameObject> _locked = new List<GameObject>();
        List<GameObject> _unlocked = new List<GameObject>();
        List<GameObject> _canAdd = new List<GameObject>();
        for (int i = 0; i < _heroes.Length; i++)
        {
            PlayerProfile.UnlockedCharacterData _character = PlayerProfile.Instance.ActiveProfile.FindUnlockedHeroData(_heroes[i].GetComponent<GlobalAssetId>().Id);
            if (_character == null)
            {
                _locked.Add(_heroes[i]);
            }
            else
            {
                _unlocked.Add(_heroes[i]);
                
                int _availableSlot = 0;
                int _count = 0;
                int _availableItemCount = 0;
                // Each category reads capacity from its own shop screen's ShopHandler (Item1 of
                // the returned tuple). Hero cards are counted from the hero's own
                // UnlockedHeroCards, while the other categories use profile-wide unlocked lists.
                switch (slotType)
                {
                    case ShopItemType.Potion:
                        _availableSlot = UIAlchemistScreen.Instance.ShopHandler.GetAvailableSlotCount(_character).Item1;
                        _count = _character.Potions.Count;

                        foreach (AssetId _potionOwned in PlayerProfile.Instance.ActiveProfile.UnlockedPotions)
                        {
                            // The flag stays true only when no equipped entry has the same Id, so
                            // _availableItemCount counts owned items that are not equipped.
                            bool _isOwnedByHero = true;
                            foreach (AssetId _potionEquip in _character.Potions)
                            {
                                if (_potionEquip.Id == _potionOwned.Id)
                                {
                                    _isOwnedByHero = false;
                                    break;
                                }
                            }

                            if (_isOwnedByHero)
                            {
                                _availableItemCount++;
                            }
                        }
                        break;
                    case ShopItemType.HeroCard:
                        _availableSlot = UITrainerScreen.Instance.ShopHandler.GetAvailableSlotCount(_character).Item1;
                        _count = _character.HeroCards.Count;

                        foreach (AssetId _potionOwned in _character.UnlockedHeroCards)
                        {
                            bool _isOwnedByHero = true;
                            foreach (AssetId _potionEquip in _character.HeroCards)
                            {
                                if (_potionEquip.Id == _potionOwned.Id)
                                {
                                    _isOwnedByHero = false;
                                    break;
                                }
                            }
                            
                            if (_isOwnedByHero)
                            {
                                _availableItemCount++;
                            }
                        }
                        break;
                    case ShopItemType.Equipment:
                        _availableSlot = UIBlacksmithScreen.Instance.ShopHandler.GetAvailableSlotCount(_character).Item1;
                        _count = _character.Equipment.Count;

                        foreach (AssetId _potionOwned in PlayerProfile.Instance.ActiveProfile.UnlockedEquipments)
                        {
                            bool _isOwnedByHero = true;
                            foreach (AssetId _potionEquip in _character.Equipment)
                            {
                                if (_potionEquip.Id == _potionOwned.Id)
                                {
                                    _isOwnedByHero = false;
                                    break;
                                }
                            }
                            
                            if (_isOwnedByHero)
                            {
                                _availableItemCount++;
                            }
                        }
                        break;
                    case ShopItemType.Rune:
                        _availableSlot = UIWagonMerchantScreen.Instance.ShopHandler.GetAvailableSlotCount(_character).Item1;
                        _count = _character.Runes.Count;

                        foreach (AssetId _potionOwned in PlayerProfile.Instance.ActiveProfile.UnlockedRunes)
                        {
                            bool _isOwnedByHero = true;
                            foreach (AssetId _potionEquip in _character.Runes)
                            {
                                if (_potionEquip.Id == _potionOwned.Id)
                                {
                                    _isOwnedByHero = false;
                                    break;
                                }
                            }
                            
                            if (_isOwnedByHero)
                            {
                                _availableItemCount++;
                            }
                        }
                        break;
                }
                
                // With 3 slots, 2 equipped and 1 spare item, the hero is added. With 3 slots and 3
                // equipped, or with no spare item, it is not.
                if (_availableSlot > _count && _availableItemCount > 0)
                {
                    _canAdd.Add(_heroes[i]);
                }
            }
        }

        List<GameObject> _order = new List<GameObject>();
        _order.AddRange(_heroes);
        
        //activate the specific number of icons
        for (int i = 0; i < _order.Count; i++)
        {
            // This re-activates every hero slot, and only the exclamation marks are changed. Icon
            // state and hero binding are left as they are.
            HeroIconsRoot.GetChild(i).gameObject.SetActive(true);
            UIHeroIcon _anIcon = HeroIconsRoot.GetChild(i).GetComponent<UIHeroIcon>();

            if (_locked.Contains(_order[i]))
            {
                // Locked heroes never show the mark, even if their slot data would qualify.
                _anIcon.ToggleExclamentionMark(false);
            }
            else
            {
                if (_canAdd.Contains(_order[i]))
                {
                    _anIcon.ToggleExclamentionMark(true);
                }
                else
                {
                    _anIcon.ToggleExclamentionMark(false);
                }
            }
        }
    }
    
    /// <param name="withSound">
    /// this is FALSE when this is called when user is navigating with arrow keys
    /// </param>
    public void SelectHeroBySiblingIndex(int index, bool withSound)
    {
        // The accept sound plays only when withSound is true.
        if (withSound)
        {
            AudioManager.Instance.PlaySfx(AudioFiles.Instance.UISelectAcceptClip);
        }

        for (int i = 0; i < HeroIconsRoot.childCount; i++)
        {
            UIHeroIcon _anIcon = HeroIconsRoot.GetChild(i).GetComponent<UIHeroIcon>();
            
            // The target icon is set to Selected even if it was Unclickable, so callers pick the
            // index through the navigation helpers.
            if (i == index)
            {
                _anIcon.SetState(UISelectable.State.Selected);
                // Keeps the selected hero's id and index for SelectedHeroHasThis_HeroCard and
                // later navigation.
                CurrentSelectedHero = _anIcon.HeroId;
                CurrentSelectedHeroIndex = i;
            }
            else
            {
                // Unclickable icons are left alone, so locked heroes stay locked when the
                // selection moves.
                if(_anIcon.CurrentState != UISelectable.State.Unclickable)
                    _anIcon.SetState(UISelectable.State.Unselected);
            }
        }
    }

    /// <summary>
    /// Returns the next non-Unclickable index, wrapping around the end. With 5 icons, a current
    /// index of 4 and icon 0 Unclickable, it returns 1.
    /// </summary>
    public int GetIndexOfNextSelectableHeroIcon(int currentIndex)
    {
        int? _result = null;
        
        int i = (currentIndex + 1) % HeroIconsRoot.childCount;

        // The loop exits only when it finds a selectable icon, so at least one must exist. The
        // current index is returned if it is the only selectable icon.
        while (_result == null)
        {
            if (HeroIconsRoot.GetChild(i).GetComponent<UIHeroIcon>().CurrentState != UISelectable.State.Unclickable)
            {
                _result = i;
                break;
            }

            i = (i + 1) % HeroIconsRoot.childCount;
        }
        
        return _result.Value;
    }

    public int GetIndexOfPreviousSelectableHeroIcon(int currentIndex)
    {
        int? _result = null;

        // Adding childCount before the modulo keeps the index non-negative, because C# % keeps the
        // sign. With 5 children, a current index of 0 gives (0 - 1 + 5) % 5 = 4.
        int i = (currentIndex - 1 + HeroIconsRoot.childCount) % HeroIconsRoot.childCount;

        while (_result == null)
        {
            if (HeroIconsRoot.GetChild(i).GetComponent<UIHeroIcon>().CurrentState != UISelectable.State.Unclickable)
            {
                _result = i;
                break;
            }

            i = (i - 1 + HeroIconsRoot.childCount) % HeroIconsRoot.childCount;
        }
        
        return _result.Value;
    }
    
    /// <summary>
    /// Counts every child whose state is not Unclickable, whether or not the child is active.
    /// </summary>
    public int SelectableHeroesCount()
    {
        int _count = 0;
        for (int i = 0; i < HeroIconsRoot.childCount; i++)
        {
            if (HeroIconsRoot.GetChild(i).GetComponent<UIHeroIcon>().CurrentState != UISelectable.State.Unclickable)
            {
                _count += 1;
            }
        }

        return _count;
    }
    
    /// <summary>
    /// FindUnlockedHeroData returns null for a locked hero, so CurrentSelectedHero must refer to an
    /// unlocked hero before this is called.
    /// </summary>
    public bool SelectedHeroHasThis_HeroCard(AssetId artifactId)
    {
        return HeroHasThis(artifactId,
            PlayerProfile.Instance.ActiveProfile.FindUnlockedHeroData(CurrentSelectedHero).HeroCards);
    }

    /// <summary>
    /// Returns the id of the first unlocked hero, in profile order, whose potions, equipment or
    /// runes contain the asset, or AssetId.Nill if none do. Hero cards are not checked.
    /// </summary>
    public AssetId FindHeroIdWithAsset(AssetId asset)
    {
        List<AssetId> _assetsToCheck = new List<AssetId>();

        for (int i = 0; i < PlayerProfile.Instance.ActiveProfile.UnlockedHeroes.Count; i++)
        {
            // One list is reused for each hero, and clearing it keeps the previous hero's items
            // out of the check.
            _assetsToCheck.Clear();
            PlayerProfile.UnlockedCharacterData _heroData = PlayerProfile.Instance.ActiveProfile.UnlockedHeroes[i];
            _assetsToCheck.AddRange(_heroData.Potions);
            _assetsToCheck.AddRange(_heroData.Equipment);
            _assetsToCheck.AddRange(_heroData.Runes);

            if (HeroHasThis(asset, _assetsToCheck))
            {
                return _heroData.Asset_Id;
            }
        }

        return AssetId.Nill;
    }
    
    /// <summary>
    /// Matches on the Id field only and stops at the first hit; an empty list returns false.
    /// </summary>
    private bool HeroHasThis(AssetId assetToCheck, List<AssetId> heroAssets)
    {
        bool _hasThis = false;
        foreach (AssetId _asset in heroAssets)
        {
            if (_asset.Id == assetToCheck.Id)
            {
                _hasThis = true;
                break;
            }
        }

        return _hasThis;
    }
}
