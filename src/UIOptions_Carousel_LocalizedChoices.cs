/*
 * Horizontal option that cycles through localized choices and passes the chosen index to Confirm.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIOptions_Carousel_LocalizedChoices : UIHorizontalOptions
{
	[SerializeField] private Assets.SimpleLocalization.Scripts.LocalizeTextTMP _currentChoice;
	[SerializeField] private List<TextData> _choices = new List<TextData>();

	private int _selectedIndex;

	public Action<int> Confirm { get; set; }

	public int SelectedIndex
	{
		get { return _selectedIndex; }
		// Wraps at both ends: with three choices, 0 minus one becomes 2 and 2 plus one becomes 0.
		// The shown text updates on every set.
		set
		{
			if(value < 0)
			{
				_selectedIndex = _choices.Count - 1;
			}
			else
			{
				if(value > _choices.Count - 1)
				{
					_selectedIndex = 0;
				}
				else
				{
					_selectedIndex = value;
				}
			}

			_currentChoice.UpdateTextAndApply(_choices[_selectedIndex]);
		}
	}
        
    public override void Move_Left()
    {
		SelectedIndex--;
	}

	public override void Move_Right()
	{
		SelectedIndex++;
	}

    public override void OnConfirm()
    {
		Confirm(SelectedIndex);
    }
}
