/*
 * Pools effect instances per prefab, keyed by each prefab's position in the array loaded from
 * Resources in Awake. FreeInstances and UsedInstances are parallel lists indexed the same way, and
 * every instance stores that index in PrefabGroupIndex so Recycle can find its lists. Callers get
 * an instance by prefab, name or index, which moves it from free to used (creating one when the
 * free list is empty). They hand it back through Recycle, which resets it and returns it to the
 * free list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class VisualEffectsManagement : SingletonMonoBehaviour<VisualEffectsManagement>
{
    GameObject[] EffectPrefabs;
    /// <summary>
    /// Number of instances pre-created per prefab in Awake; it is not a cap, since GetFreeInstance
    /// instantiates more when a free list runs dry.
    /// </summary>
    public int MaxPoolItems;
    /// <summary>
    /// The attribute applies to FreeInstances below, keeping it out of Unity serialization.
    /// </summary>
    [System.NonSerialized]

    List<GameObject>[] FreeInstances;
    List<GameObject>[] UsedInstances;

    Dictionary<GameObject, int> PrefabIndices;

    protected override void Awake()
    {
        base.Awake();
        EffectPrefabs = Resources.LoadAll<GameObject>("Prefabs/Effects/");
        PrefabIndices = new Dictionary<GameObject, int>(EffectPrefabs.Length);

        FreeInstances = new List<GameObject>[EffectPrefabs.Length];
        UsedInstances = new List<GameObject>[EffectPrefabs.Length];

        for (int x = 0; x < EffectPrefabs.Length; x++) {
            FreeInstances[x] = new List<GameObject>();
            UsedInstances[x] = new List<GameObject>();

            PrefabIndices.Add(EffectPrefabs[x],x);

            for (int i = 0; i < MaxPoolItems; i++){
                var recyclableFx = Instantiate(EffectPrefabs[x]);
                recyclableFx.GetComponent<IVisualEffect>().PrefabGroupIndex = x;
                recyclableFx.transform.SetParent(transform);
                // Reparenting can change local scale, so the prefab's scale is reapplied; Recycle
                // does the same to undo the scaling that Play applies.
                recyclableFx.transform.localScale = EffectPrefabs[x].transform.localScale;
                recyclableFx.SetActive(false);
                FreeInstances[x].Add(recyclableFx);
            }
        }
    }
    
    public void RecycleAllNow()
    {
        for (int x = 0; x < EffectPrefabs.Length; x++)
        {
            // Here we force iteration over a new list built from the GameObjects in UsedInstances since the
            // original list will be modified as we iterate
            List<GameObject> list = new List<GameObject>(UsedInstances[x]);

            for (int i = 0; i < list.Count; i++)
            {
                Recycle(list[i]);
            }
        }
    }

    public void Recycle(GameObject instance)
    {
        int effectIndex = instance.GetComponent<IVisualEffect>().PrefabGroupIndex;
        
        // Only in-use instances are reset and moved; recycling an instance that is already free
        // does nothing, and one in neither list is only logged.
        if(UsedInstances[effectIndex].Contains(instance))
        {
            // Clears completion callbacks so the next user of this instance does not inherit them.
            instance.GetComponent<IVisualEffect>().OnCompleted = null;
            instance.transform.SetParent(transform);
            instance.transform.localScale = EffectPrefabs[effectIndex].transform.localScale;
            instance.SetActive(false);
            UsedInstances[effectIndex].Remove(instance);
            FreeInstances[effectIndex].Add(instance);
        }
        else if(!FreeInstances[effectIndex].Contains(instance))
        {
            Debug.Log("should be here");
        }
    }
    
    void Update()
    {
    }

    GameObject PlayEffect(int prefabIndex, Vector3 location)
    {
        GameObject fx = GetFreeInstance(prefabIndex);

        fx.SetActive(true);
        // Position is local to the instance's parent, which is this manager unless a caller has
        // reparented it.
        fx.transform.localPosition = location;
        fx.GetComponent<IVisualEffect>().Play();

        return fx;
    }

    /// <summary>
    /// Same as PlayEffect but leaves starting playback to the caller.
    /// </summary>
    GameObject GetEffect(int prefabIndex, Vector3 location)
    {
        GameObject fx = GetFreeInstance(prefabIndex);

        fx.SetActive(true);
        fx.transform.localPosition = location;

        return fx;
    }

    public GameObject GetEffect(string prefabName, Vector3 location)
    {
        for (int i = 0; i < EffectPrefabs.Length; i++)
        {
            var fx = EffectPrefabs[i].GetComponent<IVisualEffect>();

            if (fx != null)
            {

                // A component's name equals its GameObject's name in Unity; the first matching
                // prefab wins, prefabs without IVisualEffect are skipped, and no match returns
                // null.
                if (fx.name == prefabName)
                {
                    return GetEffect(fx.gameObject, location);
                }
            }
        }

        return null;
    }

    public GameObject PlayEffect(string prefabName, Vector3 location)
    {
        for (int i = 0; i < EffectPrefabs.Length; i++)
        {
            var fx = EffectPrefabs[i].GetComponent<IVisualEffect>();

            if (fx != null)
            {

                if (fx.name == prefabName)
                {
                    return PlayEffect(fx.gameObject, location);
                }
            }
        }

        return null;
    }

    public GameObject PlayEffect(GameObject prefab, Vector3 location)
    {
        int prefabIndex;
        // Dictionary indexing throws KeyNotFoundException for a prefab not loaded in Awake,
        // whereas the name overloads return null.
        prefabIndex = PrefabIndices[prefab];
        return PlayEffect(prefabIndex, location);
    }

    public GameObject GetEffect(GameObject prefab, Vector3 location)
    {
        int prefabIndex;
        prefabIndex = PrefabIndices[prefab];
        return GetEffect(prefabIndex, location);
    }

    public void PlayTextEffect(GameObject prefab, Vector3 location, string text)
    {
        int prefabIndex;
        prefabIndex = PrefabIndices[prefab];
        GameObject fx = GetFreeInstance(prefabIndex);

        fx.SetActive(true);
        fx.transform.localPosition = location;

        var tfx = fx.GetComponent<TextVisualEffectClientObject>();

        // Text is assigned before Play; the prefab must carry a TextVisualEffectClientObject
        // component.
        tfx.Text = text;

        fx.GetComponent<IVisualEffect>().Play();
    }
    
    GameObject GetFreeInstance(int effectIndex)
    {
        if (FreeInstances[effectIndex].Count > 0)
        {
            // Takes from the end of the free list so removal needs no shifting.
            GameObject recyclable = FreeInstances[effectIndex][FreeInstances[effectIndex].Count - 1];
            FreeInstances[effectIndex].RemoveAt(FreeInstances[effectIndex].Count - 1);
            UsedInstances[effectIndex].Add(recyclable);
            return recyclable;
        }
        else
        {
            // An overflow instance is set up as in Awake but goes straight into the used list, so
            // Recycle later adds it to the free list and the pool grows.
            var recyclableFx = Instantiate<GameObject>(EffectPrefabs[effectIndex]);
            recyclableFx.GetComponent<IVisualEffect>().PrefabGroupIndex = effectIndex;
            recyclableFx.transform.SetParent(transform);
            recyclableFx.transform.localScale = EffectPrefabs[effectIndex].transform.localScale;
            recyclableFx.SetActive(false);
            UsedInstances[effectIndex].Add(recyclableFx);
            return recyclableFx;
        }
    }
}
