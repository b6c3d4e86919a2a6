/*
 * A slider whose left/right input moves its value by a fixed step, held between 0 and _stepMax on
 * top of the slider's own range. OnConfirm passes the current value to Confirm.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIOptions_Slider : UIHorizontalOptions
{
    public float _step = 0.1f;
    public float _stepMax = 1f;

    [SerializeField] private Slider _slider;

    public Action<float> Confirm { get; set; }

    public void SetSlider(float value)
    {
        _slider.value = value;
    }

    #region Implement

    public override void Move_Left()
    {
        // With step 0.1 and value 0.05, this gives -0.05, which the check below snaps to 0.
        _slider.value -= _step;
        
        if (_slider.value < 0f)
            _slider.value = 0f;
    }

    public override void Move_Right()
    {
        _slider.value += _step;
        
        if (_slider.value > _stepMax)
            _slider.value = _stepMax;
    }

    public override void OnConfirm()
    {
        Confirm(_slider.value);
    }

#endregion
}
