/*
 * Each frame, polls the current gamepad through the Input System. It logs a console message on the
 * press and release edge of the face, menu, shoulder and trigger buttons, and logs the left stick
 * value whenever it is off centre. Start and FixedUpdate are empty, so all work happens in Update.
 * No state is kept between frames because the edge flags come from the Input System's own
 * per-frame tracking.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class DebugGamepad : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Gamepad.current is null when no pad is attached, so the whole block is skipped in that
        // case rather than throwing.
        Gamepad g = Gamepad.current;
        if (g != null)
        {
            // wasPressedThisFrame is true only in the frame the button goes down, so holding a
            // button produces one message, not one per frame.
            if (g.aButton.wasPressedThisFrame)
            {
                Debug.Log("b down");
            }

            if (g.aButton.wasReleasedThisFrame)
            {
                Debug.Log("b up");
            }

            if (g.bButton.wasPressedThisFrame)
            {
                Debug.Log("b down");
            }

            if (g.bButton.wasReleasedThisFrame)
            {
                Debug.Log("b up");
            }

            if (g.xButton.wasPressedThisFrame)
            {
                Debug.Log("b down");

            }

            if (g.xButton.wasReleasedThisFrame)
            {
                Debug.Log("b up");
            }


            if (g.yButton.wasPressedThisFrame)
            {
                Debug.Log("b down");

            }

            if (g.yButton.wasReleasedThisFrame)
            {
                Debug.Log("b up");

            }

            if (g.startButton.wasPressedThisFrame)
            {
                Debug.Log("b down");

            }

            if (g.startButton.wasReleasedThisFrame)
            {
                Debug.Log("b up");
            }

            if (g.selectButton.wasPressedThisFrame)
            {
                Debug.Log("b down");

            }

            if (g.selectButton.wasReleasedThisFrame)
            {
                Debug.Log("b up");
            }

            if (g.leftShoulder.wasPressedThisFrame)
            {
                Debug.Log("b down");
            }

            if (g.leftShoulder.wasReleasedThisFrame)
            {
                Debug.Log("b up");
            }

            if (g.rightShoulder.wasPressedThisFrame)
            {
                Debug.Log("b down");
            }

            if (g.rightShoulder.wasReleasedThisFrame)
            {
                Debug.Log("b up");
            }


            // Triggers are analog, but the Input System exposes them as buttons, so these edges
            // fire when the trigger crosses its press threshold.
            if (g.leftTrigger.wasPressedThisFrame)
            {
                Debug.Log("b down");
            }

            if (g.leftTrigger.wasReleasedThisFrame)
            {
                Debug.Log("b up");
            }

            if (g.rightTrigger.wasPressedThisFrame)
            {
                Debug.Log("b down");
            }

            if (g.rightTrigger.wasReleasedThisFrame)
            {
                Debug.Log("b up");
            }

            Vector2 analogLeft = g.leftStick.ReadValue();

            // This is an exact comparison with zero, so any nonzero reading is logged in every
            // frame it persists.
            if (analogLeft != Vector2.zero)
            {
                Debug.Log(analogLeft);
            }

        }
    }

    private void FixedUpdate()
    {
        
    }
}
