/*
 * Holds a hero's attribute scores and rolls skill checks against them. Static helpers find the
 * attributes under a map object and show a roll effect over its head. A check passes when the
 * attribute is at least a random target drawn with RNG.Next(1, 11).
 */
using UnityEngine;

public class HeroAttributes : MonoBehaviour
{
    [Range(0,10)]
	public int Courage = 5;
    [Range(0, 10)]
    public int Sanity = 5;
    [Range(0, 10)]
    public int BaseDefence = 5;
    [Range(0, 10)]
    public int BaseMagicResistance = 5;
    [Range(0, 10)]
    public int SaveVsDeath = 5;
    [Range(0, 10)]
    public int SaveVsTraps = 5;
    [Range(1, 10)]
    public int Initiative = 5;

    public int PotionSlots = 2;
    public int HeroCardSlots = 2;
    public int EquipmentSlots = 2;
    public int RuneSlots = 1;
    public int ActiveInitiative { get; set; }

    public int BonusOverwhelmDamage { get; set; } = 0;
    
    public static bool HelpeCheckSkill(MapObject mapObject, HeroSkillId id)
    {
        // Searches children and returns false when no HeroAttributes is found, so objects without
        // one fail every check.
        HeroAttributes attributes = mapObject.GetComponentInChildren<HeroAttributes>();
        if (attributes != null)
        {
            return attributes.CheckSkill(id);
        }
        return false;
    }

    public bool CheckSkill(HeroSkillId skillToCheck)
    {
        int roll = 0;

        switch (skillToCheck)
        {
            case HeroSkillId.Courage: roll = Courage; break;
            case HeroSkillId.Sanity: roll = Sanity; break;
            case HeroSkillId.BaseDefence: roll = BaseDefence; break;
            case HeroSkillId.BaseMagicResistance: roll = BaseMagicResistance; break;
            case HeroSkillId.SaveVsDeath: roll = SaveVsDeath; break;
            case HeroSkillId.SaveVsTraps: roll = SaveVsTraps; break;
            case HeroSkillId.Initiative: roll = Initiative; break;
        }

        // Also reached for a skill with no case above, so such a check always fails.
        if (roll == 0) //Cannot do that check
        {
            return false;
        }
        int target = RNG.Next(1, 11);

        // For example, Courage 5 passes when the target is 5 or lower; a higher attribute passes
        // for more targets.
        return (roll >= target);
    }

    public static bool HelpePlay(string effectId, MapObject mapObject, HeroSkillId skillId, bool mustEqualThisToShowEffect)
    {
     
        bool result = HelpeCheckSkill(mapObject, skillId);

        // The effect appears at the object's position, or at its clothes' custom overhead icon
        // point when one is set.
        Vector3 pos =  mapObject.transform.position;

        CreatureClothes clothes = mapObject.GetComponentInChildren<CreatureClothes>();
        if (clothes != null && clothes.CustomOverheadIconsPosition != null)
        {
            pos = clothes.CustomOverheadIconsPosition.transform.position;
        }

        GameObject effect = VisualEffectsManagement.Instance.GetEffect(effectId, pos);
        // The effect shows success when the roll's result equals mustEqualThisToShowEffect, so a
        // caller can mark a failed roll as the good outcome; the raw roll result is returned.
        effect.GetComponent<RollAttributeEffect>().IsSuccess = (result == mustEqualThisToShowEffect);
        effect.GetComponent<IVisualEffect>().Play();

        return result;
    }

    /// <summary>
    /// Shows the effect with a given outcome and rolls nothing.
    /// </summary>
    public static void HelpePlay(string effectId, MapObject mapObject, bool isSuccess) //cheat deaht
    {
        Vector3 pos = mapObject.transform.position;

        CreatureClothes clothes = mapObject.GetComponentInChildren<CreatureClothes>();
        if (clothes != null && clothes.CustomOverheadIconsPosition != null)
        {
            pos = clothes.CustomOverheadIconsPosition.transform.position;
        }

        GameObject effect = VisualEffectsManagement.Instance.GetEffect(effectId, pos);
        effect.GetComponent<RollAttributeEffect>().IsSuccess = isSuccess;
        effect.GetComponent<IVisualEffect>().Play();
    }
}
