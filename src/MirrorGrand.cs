/*
 * Copies every active, living hero through Mirror's copy routine once the scene starts, but only
 * when no Creator instance exists. Start queues a waiting event. That event's routine builds four
 * cells in a line beside the mirror, plays a sound, and then copies the heroes half a second apart
 * into those shared cells.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MirrorGrand : MonoBehaviour{
    public AudioClip[] Sfx;

    // Start is called before the first frame update
    void Start(){
        if(Creator.Instance == null) {
            WaitingEventData waitingEvent = new WaitingEventData();
            waitingEvent.ActionRef = OnWaitingEventExecuted;
            waitingEvent.Args = null;
            CharacterTurnSystem.Instance.WaitingEvents.Add(waitingEvent);
        }
    }

    public void OnWaitingEventExecuted(EventArguments sourceArgs) {
        StartCoroutine(OnWaitingEventExecutedRoutine(sourceArgs));
    }

    public IEnumerator OnWaitingEventExecutedRoutine(EventArguments sourceArgs) {
        yield return new WaitForSeconds(0.2f);
        var emptyCells = new List<Vector2Int>();
        // When rotation 0 is active, the cells are one BottomLeft_orLEFT step followed by 0 to 3
        // BottomRight_orBOTTOM steps. Otherwise they are two BottomRight_orBOTTOM steps followed
        // by 0 to 3 TopRight_orRIGHT steps.
        if (GetComponent<MapObjectRotation>().Rotations[0].Root.activeSelf) {
            emptyCells.Add(GetComponent<MapObject>().GridPosition + Queries.BottomLeft_orLEFT);
            emptyCells.Add(GetComponent<MapObject>().GridPosition + Queries.BottomLeft_orLEFT + Queries.BottomRight_orBOTTOM);
            emptyCells.Add(GetComponent<MapObject>().GridPosition + Queries.BottomLeft_orLEFT + Queries.BottomRight_orBOTTOM + Queries.BottomRight_orBOTTOM);
            emptyCells.Add(GetComponent<MapObject>().GridPosition + Queries.BottomLeft_orLEFT + Queries.BottomRight_orBOTTOM + Queries.BottomRight_orBOTTOM + Queries.BottomRight_orBOTTOM);
        }
        else {
            emptyCells.Add(GetComponent<MapObject>().GridPosition + Queries.BottomRight_orBOTTOM + Queries.BottomRight_orBOTTOM);
            emptyCells.Add(GetComponent<MapObject>().GridPosition + Queries.BottomRight_orBOTTOM + Queries.BottomRight_orBOTTOM + Queries.TopRight_orRIGHT);
            emptyCells.Add(GetComponent<MapObject>().GridPosition + Queries.BottomRight_orBOTTOM + Queries.BottomRight_orBOTTOM + Queries.TopRight_orRIGHT + Queries.TopRight_orRIGHT);
            emptyCells.Add(GetComponent<MapObject>().GridPosition + Queries.BottomRight_orBOTTOM + Queries.BottomRight_orBOTTOM + Queries.TopRight_orRIGHT + Queries.TopRight_orRIGHT + Queries.TopRight_orRIGHT);
        }
        AudioManager.Instance.PlaySfx(Sfx);
        yield return new WaitForSeconds(0.5f);
        for (int i = 0; i < Game.Instance.RegisteredHeroes.Count; i++) {
            if (Game.Instance.RegisteredHeroes[i].activeInHierarchy
                   && Game.Instance.RegisteredHeroes[i].GetComponent<Health>().IsDead == false) {
                // All copies share emptyCells, and Mirror removes each cell it draws, so each copy
                // takes a different one of the four cells.
                Mirror.CopyCreatureAroundIt(Game.Instance.RegisteredHeroes[i].GetComponent<Creature>(), emptyCells);
                // The wait follows only heroes that were copied, so skipped heroes add no delay.
                yield return new WaitForSeconds(0.5f);
            }
        }
    }
}
