using UnityEngine;

// Utility methods for determining untyped input
public static class InputUtility
{
    //Cached values for fast access
    public static readonly KeyCode[]    KeyCodeValues   = (KeyCode[])System.Enum.GetValues(typeof(KeyCode));          

    //Get an input from a polled cached values of the virtual axes and keys => Used as a determination algorithm for assigning controls
    public static KeyCode anyKey() 
    {
        // Starts at 1 to skip None, which sorts first because every KeyCode value is non-negative.
        // Returns the first key pressed this frame in enum order.
        for(int cachedValuesCount = KeyCodeValues.Length, i = 1; i < cachedValuesCount; i++) //None => 0 is skipped, don't bind buttons to none
        {
            KeyCode value = KeyCodeValues[i];
            if(Input.GetKeyDown(value)) 
            {
                return value;
            }
        }
        
        return KeyCode.None;
    }

    // INputs computed for xbox buttons, don't use virtual axes
    public static KeyCode anyGamepadButton()
    {
        // Checks JoystickButton0 to JoystickButton19. This relies on those 20 KeyCode values being
        // consecutive. The first one pressed wins.
        for(int i = 0; i < 20; i++)
        {
            KeyCode input = KeyCode.JoystickButton0 + i;
            if(Input.GetKeyDown(input)) 
            {
                return input;
            }
        }
        
        return KeyCode.None;
    }
}
