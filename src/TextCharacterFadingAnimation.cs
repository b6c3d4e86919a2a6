/*
 * Reveals TextMeshPro text word by word with a fade-in. SetTextAndFade splits the string into
 * tokens, where each rich-text tag is its own special token and each word keeps its trailing
 * space. Update then starts fading more tokens over time and rebuilds the text with per-token
 * alpha tags. CompleteNow shows everything at full alpha at once.
 */
using TMPro;
using UnityEngine;

public class TextCharacterFadingAnimation : MonoBehaviour
{
    public float CharacterFadeSpeed = 0.1f;
    /// <summary>
    /// For example, 10 per second with 0.35 s elapsed means the first 3 tokens have started fading.
    /// </summary>
    public float CharactersPerSecondToFade = 10f;
    float TimeStarted;

    private class CharacterData
    {
        public float Alpha;
        public string Text;
        public bool IsSpecial;
    }

    public TextMeshProUGUI TextRef;
    System.Collections.Generic.List<CharacterData> AllCharacters = new System.Collections.Generic.List<CharacterData>(capacity: 1000);

    public bool IsCompleted
    {
        get
        {
            // Tokens start in order and gain alpha at the same rate, so the last token is the last
            // to reach 1.
            if (AllCharacters[AllCharacters.Count - 1].Alpha >= 1f)
            {
                return true;
            }

            return false;
        }
    }

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        int charactersToFadeThisFrame = (int)((Time.time - TimeStarted) * CharactersPerSecondToFade);

        if (charactersToFadeThisFrame >= AllCharacters.Count)
        {
            charactersToFadeThisFrame = AllCharacters.Count;
        }

        for (int i = 0; i < charactersToFadeThisFrame; i++)
        {
            // Alpha rises by CharacterFadeSpeed per second, so at 0.1 each token takes 10 s to
            // become fully opaque.
            AllCharacters[i].Alpha += Time.deltaTime * CharacterFadeSpeed;

            if (AllCharacters[i].Alpha >= 1f)
            {
                AllCharacters[i].Alpha = 1f;
            }
        }

        AssembleText();
    }

    public void SetTextAndFade(string text)
    {
        TimeStarted = Time.time;
        AllCharacters.Clear();

        CharacterData characters = new CharacterData();

        for (int i = 0; i < text.Length; i++)
        {
            if (text[i] == '<')
            {
                if (string.IsNullOrEmpty(characters.Text) == false)
                {
                    AllCharacters.Add(characters);
                    characters = new CharacterData();
                }

                // Copies everything from '<' through the next '>' into one special token, then
                // moves i to the '>' so the outer loop continues after the tag.
                for (int l = i; l < text.Length; l++)
                {
                    characters.Text += text[l];
                    if (text[l] == '>')
                    {
                        characters.IsSpecial = true;
                        AllCharacters.Add(characters);

                        characters = new CharacterData();

                        i = l;
                        break;
                    }
                }

            }
            else
            {
                characters.Text += text[i];

                // A space closes the current word, so each token carries its own trailing space.
                if (text[i] == ' ')
                {
                    AllCharacters.Add(characters);
                    characters = new CharacterData();
                }
            }
        }

        if (string.IsNullOrEmpty(characters.Text) == false)
        {
            AllCharacters.Add(characters);
        }

        // The text starts empty and only shows once Update starts the first token.
        TextRef.text = string.Empty;
    }

    public void CompleteNow()
    {
        string result = string.Empty;
        for (int i = 0; i < AllCharacters.Count; i++)
        {
            AllCharacters[i].Alpha = 1f;
            result += AllCharacters[i].Text;
        }
        TextRef.text = result;
    }

    private void AssembleText()
    {
        string result = string.Empty;
        for (int i = 0; i < AllCharacters.Count; i++)
        {
            // Output stops at the first token that has not started, so later words stay hidden.
            if (AllCharacters[i].Alpha <= 0f)
            {
                break;
            }

            // Special tokens and fully opaque tokens are written as they are, which keeps tags out
            // of the alpha wrapping.
            if (AllCharacters[i].IsSpecial || AllCharacters[i].Alpha >= 1f)
            {
                result += AllCharacters[i].Text;
            }
            else
            {
                // Alpha becomes a two-digit hex TextMeshPro alpha tag; for example, 0.5 gives 127,
                // which is written as 7F.
                int colorValue = (int)(AllCharacters[i].Alpha * 255f);
                string hex = colorValue.ToString("X2");
                result += $"<alpha=#{hex}>{AllCharacters[i].Text}";
            }

        }
        TextRef.text = result;
    }
}
