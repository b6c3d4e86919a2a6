/*
 * Horizontal option whose confirm simply invokes the assigned Confirm action.
 */
using System;
using UnityEngine;

public class UIOptions_Button : UIHorizontalOptions
{
    public Action Confirm { get; set; }

    public override void OnConfirm()
    {
        Confirm();
    }
}
