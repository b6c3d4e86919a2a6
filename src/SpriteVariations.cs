/*
 * Picks one sprite at random from Variations in Awake and assigns it to the renderer.
 */
using UnityEngine;

public class SpriteVariations : MonoBehaviour
{
    public SpriteRenderer RendererRer;
    public Sprite[] Variations;

    private void Awake()
    {
        RendererRer.sprite = Variations[Random.Range(0, Variations.Length)];
    }
}   
