/*
 * Puts a damaging firewall on the map grid and shows it with a birth effect, then a looping
 * effect. Start registers its MapObject and picks a random scale and a matching pair of birth and
 * loop effects. It also queues a turn-system event that hurts any creature already on its tile. A
 * creature moving onto it is stopped, and a queued event deals damage, calls Stop and removes the
 * firewall from PowerUsed.Spawned. Stop unregisters it and shrinks the loop effect out. It then
 * restores the effect's scale, light intensities and sprite alpha, stops it and hides the
 * firewall.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class Firewall : MonoBehaviour
{
    public AudioClip[] DamageSfx;
    public AudioClip[] RevealSFX;
    public CreatureTeamId Team;
    IVisualEffect ActiveFX;
    IVisualEffect BirthFX;
    public FirewallPower PowerUsed { get; set; }

    /// <summary>
    /// Each axis of FinalRandomScale is drawn separately between the matching components of these
    /// two vectors; with both left at one, the scale stays (1,1,1).
    /// </summary>
    public Vector3 RandomMaxScale = Vector3.one;
    public Vector3 RandomMinScale = Vector3.one;

    private System.Collections.Generic.List<Floor> FloorsSubscribed = new();
    public float HurtTime = 0.3f;
    /// <summary>
    /// Shared by the birth and loop effects so both are drawn at the same random size.
    /// </summary>
    Vector3 FinalRandomScale;

    /// <summary>
    /// Default birth and loop names; Start swaps both together on a coin flip, so the loop always
    /// matches its birth variant.
    /// </summary>
    string firewallFx1 = "FirewallBorn1";
    string firewallFx2 = "FirewallLoop1";


    private void Start()
    {
        var mapObject = GetComponent<MapObject>();
        // Registering with the map area lets TileAt and movement callbacks find this object; Stop
        // undoes both registrations.
        Map.Instance.MapAreaRef.InsertMapObject(mapObject);
        GetComponent<MapObject>().OnMapObjectMovedOnMe += ActivateTrapOnMove;
        // For example, a min x of 0.8 and a max x of 1.2 give an x scale anywhere in that range,
        // independent of y and z.
        FinalRandomScale = new Vector3(Random.Range(RandomMinScale.x, RandomMaxScale.x), Random.Range(RandomMinScale.y, RandomMaxScale.y), Random.Range(RandomMinScale.z, RandomMaxScale.z));

        if (RNG.NextBool())
        {
            firewallFx1 = "FirewallBorn2";
            firewallFx2 = "FirewallLoop2";
        }


        // The effect is spawned at the world origin, then parented and zeroed locally so it sits
        // on the firewall.
        IVisualEffect fx = VisualEffectsManagement.Instance.PlayEffect(firewallFx1, Vector3.zero).GetComponent<IVisualEffect>();
        fx.transform.SetParent(transform);
        fx.transform.localPosition = Vector3.zero;
        fx.transform.localScale = FinalRandomScale;

        // Until this callback runs, ActiveFX stays null, and Stop uses that to tell whether only
        // the birth effect exists.
        fx.OnCompleted += SpawnLoopEffect;
        BirthFX = fx;

        // Deferred through the turn system's waiting events rather than applied here, so a
        // creature standing on the tile is damaged when those events run.
        CharacterTurnSystem.Instance.WaitingEvents.Add(new WaitingEventData()
        {
            ActionRef = OnWaitingEventExecuted2
        });
    }
    public void Stop()
    {
        var mapObject = GetComponent<MapObject>();
        Map.Instance.MapAreaRef.RemoveMapObject(mapObject);
        GetComponent<MapObject>().OnMapObjectMovedOnMe -= ActivateTrapOnMove;

        // With 0.6, sprites wait 0.3s and fade over 0.294s, and lights fade over 0.45s, so both
        // end before the 0.6s shrink completes.
        var destroyTIme = 0.6f;

        // The birth effect is still playing: skip the loop effect and hide when the birth ends.
        if (ActiveFX == null)
        {
            // Assignment replaces the handler, so SpawnLoopEffect no longer runs and the object is
            // hidden when the birth effect ends.
            BirthFX.OnCompleted = (f, g) => gameObject.SetActive(false);
            return;
        }



        SpriteRenderer[] spriteRenderers = ActiveFX.GetComponentsInChildren<SpriteRenderer>();
        Light2D[] lights = ActiveFX.GetComponentsInChildren<Light2D>();
        // Starting intensities are kept so the completion callback can put them back after the
        // fade.
        float[] lightIntensities = new float[lights.Length];

        foreach (SpriteRenderer spriteRenderer in spriteRenderers)
        {
            spriteRenderer.DOFade(0, destroyTIme * 0.49f).SetDelay(destroyTIme * 0.5f).SetEase(Ease.OutSine);
        }

        for (int i = 0; i < lights.Length; i++)
        {
            var light = lights[i];
            lightIntensities[i] = light.intensity;
            DOTween.To(() => light.intensity, x => light.intensity = x, 0, destroyTIme * .75f).SetEase(Ease.OutCubic);
        }
        var originalScale = ActiveFX.transform.localScale;
        

        // On completion the effect's scale, light intensities and sprite alpha are restored before
        // it is stopped and cleared, returning the effect object to its starting look.
        ActiveFX.transform.DOScale(Vector3.zero, destroyTIme).SetEase(Ease.Linear).OnComplete(()=>
        { 
            ActiveFX.transform.localScale = originalScale;
            for (int i = 0; i < lights.Length; i++)
            {
                lights[i].intensity = lightIntensities[i];
            }
            foreach (SpriteRenderer spriteRenderer in spriteRenderers)
            {
                spriteRenderer.color = new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, 1);
            }
            ActiveFX.Stop();
            ActiveFX = null;
            gameObject.SetActive(false);
        });

    }


    void SpawnLoopEffect(IVisualEffect fx, GameObject g)
    {
        ActiveFX = VisualEffectsManagement.Instance.PlayEffect(firewallFx2, Vector3.zero).GetComponent<IVisualEffect>();
        ActiveFX.transform.SetParent(transform);
        ActiveFX.transform.localPosition = Vector3.zero;
        ActiveFX.transform.localScale = FinalRandomScale;
    }

    
    void ActivateTrapOnMove(MoveStepArgs args)
    {
        // Stops the mover on this tile; damage is applied later by a waiting event carrying these
        // same args.
        args.InterruptMovement = true;
        CharacterTurnSystem.Instance.WaitingEvents.Add(new WaitingEventData()
        {
            ActionRef = OnWaitingEventExecuted,
            Args = args
        });
    }
    
    protected virtual void OnActivatedOnMove(MoveStepArgs args)
    {
        AudioManager.Instance.PlaySfx(DamageSfx);
        int damage = GetComponent<Damage>().GetNextDamageAndRoll();
        // The damage source is null on this path, while the start-of-life hit passes PowerUsed.
        args.CreatureRef.GetComponent<Health>().ReceiveDamageSource(null, damage, GetComponent<MapObject>(), GetComponent<Damage>().Id, Team, new System.Collections.Generic.List<DamageSourceModifierId>());

        // PowerUsed must be set before a creature steps here, since its Spawned list is accessed
        // right after Stop.
        Stop();

        PowerUsed.Spawned.Remove(gameObject);
    }

    public void OnWaitingEventExecuted(EventArguments sourceArgs)
    {
        // Only events queued by ActivateTrapOnMove reach this handler, and they carry
        // MoveStepArgs.
        MoveStepArgs castedArgs = sourceArgs as MoveStepArgs;
        OnActivatedOnMove(castedArgs);

    }
    public void OnWaitingEventExecuted2(EventArguments sourceArgs)
    {
        // Looks up a creature on the firewall's own cell; with none there, no sound plays and no
        // damage is dealt.
        Creature creature = Map.Instance.MapAreaRef.TileAt<Creature>(GetComponent<MapObject>().GridPosition);

        if (creature != null)
        {
            AudioManager.Instance.PlaySfx(DamageSfx);
            int damage = GetComponent<Damage>().GetNextDamageAndRoll();
            creature.GetComponent<Health>().ReceiveDamageSource(PowerUsed, damage, GetComponent<MapObject>(), GetComponent<Damage>().Id, Team, new System.Collections.Generic.List<DamageSourceModifierId>());
        }
    }
}
