/*
 * Gives the first living hero that reaches the object's action cell a one-time chance at a coin or
 * one point of healing, depending on Reward.
 */
using UnityEngine;

public class PerceptionCheck : MonoBehaviour
{
    [HideInInspector]
    public RewardType Reward;
    public GameObject ClothesRef;

    public enum RewardType {Coins, Health}

    // Start is called before the first frame update
    void Start()
    {
        var mo = GetComponent<MapObject>();
        GetComponent<MapObject>().OnMapObjectMovedToActionCell += DoPerceptionCheck;
        GetComponent<SpriteStates>().SetDefault();
    }

    private void DoPerceptionCheck(MapObject mo) {
        var creature = mo.GetComponent<Creature>();
        if(creature == null || (creature && creature.Team != CreatureTeamId.Heroes)) {
            return; 
        }
        // Unsubscribing here means only the first hero's arrival triggers the check, while other
        // teams and non-creatures leave it armed.
        GetComponent<MapObject>().OnMapObjectMovedToActionCell -= DoPerceptionCheck;
        WaitingEventData waitingEvent = new WaitingEventData();
        waitingEvent.ActionRef = OnWaitingEventExecuted;
        waitingEvent.Args = new MoveStepArgs() { CreatureRef = mo };
        CharacterTurnSystem.Instance.WaitingEvents.Add(waitingEvent);
    }

    public void OnWaitingEventExecuted(EventArguments sourceArgs) {
        var health = (sourceArgs as MoveStepArgs).CreatureRef.GetComponent<Health>();
        if(health == null || (health && health.IsDead)) {
            return;
        }
        // The reward is given only when RNG.Next(0, 2) returns 0; otherwise the text effect shows.
        // ClothesRef is hidden in both cases.
        if (RNG.Next(0, 2) == 0) {
            GiveReward(health);
        }
        else {
            Game.Instance.PlayTextEffect(transform.position, "NOTHING FOUND");
        }
        ClothesRef.SetActive(false);
    }

    private void GiveReward(Health healthRef){
        // Any Reward other than Coins heals one point.
        if (Reward == RewardType.Coins) {
            Game.Instance.CoinsCollected += 1;
            LootBag.Instance.PlayGetCoinsAnimation(transform.position, 1);
        }
        else {
            healthRef.ReceiveHealSource(1);
        }
    }
}
