/*
 * Switches a SpriteRenderer between four assigned sprites, and can show one temporarily before
 * returning to Default.
 */
using UnityEngine;

public class SpriteStates : MonoBehaviour
{
    public SpriteRenderer RendererRef;
    public Sprite Default;
    public Sprite Attack;
    public Sprite Hurt;
    public Sprite Used;

    public void SetDefault()
    {
        RendererRef.sprite = Default;
    }

    public void SetAttack()
    {
        RendererRef.sprite = Attack;
    }

    public void SetHurt()
    {
        RendererRef.sprite = Hurt;
    }

    public void SetUsed()
    {
        RendererRef.sprite = Used;
    }

    float? Timer = null;

    /// <summary>
    /// Ids other than Default, Attack and Hurt leave the sprite unchanged but still start the
    /// timer.
    /// </summary>
    public void SetStateWithTimer(SpriteStateId id, float time)
    {
        switch (id)
        {
            case SpriteStateId.Default:
                SetDefault();
                break;
            case SpriteStateId.Attack:
                SetAttack();
                break;
            case SpriteStateId.Hurt:
                SetHurt();
                break;
        }

        Timer = time;
    }

    private void Update()
    {
        if (Timer != null)
        {
            // Counts down in frame time; with a time of 0.3, the sprite returns to Default on the
            // first frame after 0.3 s has passed.
            Timer -= Time.deltaTime;

            if (Timer <= 0f)
            {
                Timer = null;
                SetDefault();
            }
        }
    }
}
