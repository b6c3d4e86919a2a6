/*
 * Animates the dungeon master figure on the board. In video builds F6 plays the cast-spell
 * animation. Otherwise its Spine rig plays a secondary action while the wizard voice source is
 * playing and goes back to idle when it stops. Speak plays one random clicked line and ignores
 * further calls until that clip ends.
 */
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;

public class DungeonMasterOnBoard : SingletonMonoBehaviour<DungeonMasterOnBoard>
{
    public SpineAnimation SpineRef;

    [Header("Debug")]
    public bool IsSayingRandomPhrase;

    void Update()
    {
        if (SingletonMonoBehaviour<GameBoot>.Instance.IsVideoBuild)
        {
            if (UnityEngine.Input.GetKeyDown(KeyCode.F6))
            {
                SpineRef.PlayCastSpell();
            }
        }
        else
        {
            //lips animation
            if (SingletonMonoBehaviour<WizardVoice>.Instance.SourceRef.isPlaying)
            {
                if (SpineRef.IsIdle())
                {
                    SpineRef.PlaySecondaryAction();
                }
            }
            else
            {
                if (SpineRef.IsIdle() == false)
                {
                    SpineRef.PlayIdle();
                }
            }
        }
    }

    public void Speak()
    {
        if (IsSayingRandomPhrase) return;
        StartCoroutine(Speaking());
    }

    private IEnumerator Speaking()
    {
        IsSayingRandomPhrase = true;
        AudioClip randomSfx = SingletonMonoBehaviour<AudioFiles>.Instance.DungeonMasterClicked[Random.Range(0, SingletonMonoBehaviour<AudioFiles>.Instance.DungeonMasterClicked.Length)];
        SingletonMonoBehaviour<WizardVoice>.Instance.Play(randomSfx, true);
        
        // Holds the busy flag for the clip length plus 0.1 s, e.g. a 2.0 s clip blocks Speak for
        // 2.1 s.
        yield return new WaitForSeconds(randomSfx.length + 0.1f); 

        IsSayingRandomPhrase = false;
    }
}
