/*
 * Drives button visuals that switch between gamepad and keyboard-mouse artwork, tween assigned
 * transforms between two scales on pointer enter and exit, and pulse the width of the gamepad
 * selection frame. The component forwards its Start, Update and pointer calls to each
 * UIButtonScaleEffect, which keeps its own start scale, end scale and start time.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Rendering;
using NaughtyAttributes;

public class UIButton : MonoBehaviour 
{
    public UnityEngine.GameObject GamepadDefault;
    public UnityEngine.GameObject GamepadSelected;
    public UnityEngine.GameObject KeyboardMouseDefault;

    [Serializable]
    public class UIButtonScaleEffect
    {
        public Vector3 UnscaledValue;
        public Vector3 ScaledValue;
        public Transform TargetToScale;
        public float TimeLength = 0.4f;
        public InterpolationTypeId InterpolationStyle = InterpolationTypeId.SineEaseOut;

        private Vector3 EndScale;
        private Vector3 StartScale;
        private float TimeStarted;

        public void Start()
        {
            // Start and end are both the unscaled value, so until a pointer event arrives the
            // transform is held at that scale every frame.
            StartScale = UnscaledValue;
            EndScale = UnscaledValue;
        }

        public void Update()
        {
            TargetToScale.localScale = Interpolations.GetValue(StartScale, EndScale, InterpolationStyle, TimeStarted, TimeLength, 0f);
        }

        public void OnPointerEnter(BaseEventData eventData)
        {
            StartScale = TargetToScale.localScale;
            EndScale = ScaledValue;
            // Unscaled time keeps the hover tween running when the game's time scale is 0.
            TimeStarted = Time.unscaledTime;
        }

        public void OnPointerExit(BaseEventData eventData)
        {
            StartScale = TargetToScale.localScale;
            EndScale = UnscaledValue;
            TimeStarted = Time.unscaledTime;
        }
    }

    public UIButtonScaleEffect[] ScaleEffects;

    private void Awake()
    {
        // The objects are toggled only when both are assigned; buttons without gamepad art keep
        // their scene state.
        if (GamepadDefault != null && KeyboardMouseDefault != null)
        {
            if (SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadVersion())
            {
                GamepadDefault.SetActive(true);
                KeyboardMouseDefault.SetActive(false);
            }
            else
            {
                GamepadDefault.SetActive(false);
                KeyboardMouseDefault.SetActive(true);
            }
        }
    }

    private void Start()
    {
        for(int i = 0;i< ScaleEffects.Length;i++)
        {
            ScaleEffects[i].Start();
        }
    }

    /// <summary>
    /// Both GamepadDefault and GamepadSelected are used without a null check here.
    /// </summary>
    public void SetSelectedState(bool isSelected)
    {
        GamepadDefault.SetActive(!isSelected);
        GamepadSelected.SetActive(isSelected);
    }

    private void Update()
    {
        for (int i = 0; i < ScaleEffects.Length; i++)
        {
            ScaleEffects[i].Update();
        }

        if(GamepadSelected != null && GamepadSelected.activeInHierarchy == true)
        {
            RectTransform rect = GamepadSelected.GetComponent<RectTransform>();
            float range = 1.5f;
            // PingPong(3t, 1.5) runs between 0 and 1.5, so change lies between -0.75 and 0.75; at
            // t = 0.1 it is 0.3 - 0.75 = -0.45. Because change is added to the current width each
            // frame, the width widens and narrows in turn rather than being set.
            float change = (Mathf.PingPong(3.0f * Time.unscaledTime, range) -  (range * 0.5f));
            Vector2 Size = rect.sizeDelta;
            Size.x += change;
            rect.sizeDelta = Size;
        }
    }

    public void OnPointerEnter(BaseEventData eventData)
    {
        for (int i = 0; i < ScaleEffects.Length; i++)
        {
            ScaleEffects[i].OnPointerEnter(eventData);
        }

        
    }

    public void OnPointerExit(BaseEventData eventData)
    {
        for (int i = 0; i < ScaleEffects.Length; i++)
        {
            ScaleEffects[i].OnPointerExit(eventData);
        }
        
    }
}
