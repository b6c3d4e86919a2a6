using UnityEngine;

/// <summary>
/// Map object whose fall or search counts as a completed victory objective.
/// </summary>
public class VictoryObjective : MonoBehaviour 
{
    //fields
    [Header("Debug")]
    public bool IsCompleted;

    /// <summary>
    /// Null when the property is not stored, which counts as disabled.
    /// </summary>
    public bool? IsVictoryObjectiveEnabled => GetComponent<MapObjectProperties>()
                .GetData_Bool(MapData.StoredPropertyId.IsVictoryObjectiveEnabled_Bool);

    public void Initialize()
    {
        // Add refs:
        if(IsVictoryObjectiveEnabled == true)
        {
            // Initialize and Unitialize each evaluate the flag at call time, so it must not change
            // in between, or the list keeps a stale entry.
            Game.Instance.VictoryObjectives.Add(this);
            SetupCompletionTriggers();
        }
    }
    public void Unitialize()
    {
        if(IsVictoryObjectiveEnabled == true)
        {
            Game.Instance.VictoryObjectives.Remove(this);
        }
    }

    private void SetupCompletionTriggers()
    {
        // Check if health reached zero (boss and protect char case)
        var hp = GetComponentInParent<Health>(true);
        // Health takes priority; a unit with Health never uses its search tile, and with neither
        // nothing can complete it.
        if(hp)
        {
            // The lambdas are never removed, so calling Initialize twice subscribes twice; the
            // IsCompleted guard keeps that harmless.
            hp.OnHealthReachedZero += (v) => MarkAsCompleted();
            return;
        }

        // Otherwise, search tiles can still trigger a victory, hiden within a tile:
        var searchTile = GetComponent<SearchTile>();
        if(searchTile)
        {
            searchTile.OnSearchTriggered += (v) => MarkAsCompleted();
            return;
        }
    }

    public void MarkAsCompleted()
    {
        // Later triggers have no effect once complete.
        if(IsCompleted) return; // lock already called

        IsCompleted = true;
    }
}
