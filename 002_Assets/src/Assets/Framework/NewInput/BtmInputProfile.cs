using UnityEngine;

// Input profile in charge of checking inputs and exposing them for the gameplay
// Values during the game are dependent on the pad binds, this class exposes these states independently
public class BtmInputProfile : BaseScriptableObject
{
    //Mappings are useless as a scriptable object data, that's why instead we use a default set and a runtime set to apply new states
    [SerializeField] public GamepadMappings defaultMappings;
    /// <summary>
    /// Runtime set. It may be the very object held in defaultMappings, which save() tells apart
    /// with !=.
    /// </summary>
    private GamepadMappings mappings;
    
    /// <summary>
    /// Dead zone for analog movement: a stick within this distance of zero counts as no move.
    /// </summary>
    const float             moveThreshold = 0.1f;
    private bool            isAnalogic;
    private InputAxis       moveX;
    private InputAxis       moveY;
    
    // For editor only, lets you temporarily make the editor use xbox buttons to test input reaction
    public bool             editorUseXboxGamepad = true;

    //Api, input queries the game utilizes - Private setters for internal use
    public InputButtonMapping interact          { get { return mappings.A; } }
    /// <summary>
    /// Several actions share one binding, so remapping a button changes all of them.
    /// </summary>
    public InputButtonMapping reject            { get { return mappings.B; } }
    public InputButtonMapping collect           { get { return mappings.X; } }
    public InputButtonMapping rewind            { get { return mappings.Y; } }
    
    public InputButtonMapping inventoryLeft     { get { return mappings.leftShoulder;   } }
    public InputButtonMapping inventoryRight    { get { return mappings.rightShoulder;  } }
    public InputButtonMapping focusLeft         { get { return mappings.leftTrigger;    } }
    public InputButtonMapping focusRight        { get { return mappings.rightTrigger;   } }
    /// <summary>
    /// Same trigger as focusLeft/focusRight.
    /// </summary>
    public InputButtonMapping screenLeft        { get { return mappings.leftTrigger;    } }
    public InputButtonMapping screenRight       { get { return mappings.rightTrigger;   } }
    /// <summary>
    /// Same shoulders as inventoryLeft/inventoryRight.
    /// </summary>
    public InputButtonMapping tabLeft           { get { return mappings.leftShoulder;   } }
    public InputButtonMapping tabRight          { get { return mappings.rightShoulder;  } }
    public InputButtonMapping pageLeft          { get { return mappings.dpadLeft;       } }
    public InputButtonMapping pageRight         { get { return mappings.dpadRight;      } }
    
    public InputButtonMapping toggleEdit        { get { return mappings.back;           } }
    
    public bool anyButton                       { get; private set; }
    public bool anyButtonThatChangeControlScheme{ get; private set; }
    /// <summary>
    /// Reflects the state from the last update(), not a live poll.
    /// </summary>
    public bool anyInput                        { get { return anyButton || isMove; } }
    
    public bool isMove                          { get; private set; }
    public bool isMoveLeft                      { get; private set; }
    public bool isMoveRight                     { get; private set; }
    public bool isMoveDown                      { get; private set; }
    public bool isMoveUp                        { get; private set; }
    
    private Vector2 move;
    public Vector2 moveRaw { get { return move; } }

    //General query access
    public bool isPressed  (XboxInput _button) { return mappings.isPressed  (_button); }
    public bool isJustDown (XboxInput _button) { return mappings.isJustDown (_button); }
    public bool isJustUp   (XboxInput _button) { return mappings.isJustUp   (_button); }

    //Some inputs are a bit more specialized - Like analog stick movement abstractation
    
    // Init the profile with the default values, plus the axes for move
    public void init(bool _isGamepad)
    {
        // Defaults first. Saved settings replace them only for a gamepad, and only when marked
        // hasData.
        mappings = defaultMappings;
        if( _isGamepad) 
        {
            // Load mappings from settings, if they are there (first run does not have a set of profiles)
            if( Manager.settings && Manager.settings.data.gamepad != null && Manager.settings.data.gamepad.hasData) 
            {
                mappings = Manager.settings.data.gamepad;
            }

            // Only a gamepad sets up axes. A non-gamepad profile keeps isAnalogic false and polls
            // the move directions as buttons.
            setupMoveAxes();
        }
        
        // init runs on whichever set was chosen, after the choice is final.
        mappings.init();
    }
    
    //Poll inputs, needed to be called before accessing any state, it should not be accessed from OnGUI, because latency frame issues
    public void update()
    {
        // Must run once per frame before any isMove* or anyButton read, since those are cached
        // values.
        updateMove();
        
        anyButton                           = mappings.anyButton;
        anyButtonThatChangeControlScheme    = mappings.anyButtonThatChangeControlScheme;
    }
    
    //Analogic movement checks if it uses joystick buttons or an actual analog stick
    void setupMoveAxes()
    {
        // Check if joystick controls move
        InputAxis rawMoveX = mappings.leftThumbLeft.input    .toAxis();
        InputAxis rawMoveZ = mappings.leftThumbRight.input   .toAxis();
        InputAxis rawMoveY = mappings.leftThumbDown.input    .toAxis();
        InputAxis rawMoveW = mappings.leftThumbUp.input      .toAxis();

        // Analog only when left and right resolve to the same axis and down and up to another.
        // Example: left on Axis0Negative and right on Axis0Positive both give Axis0. Keycode
        // bindings give None, which means button mode.
        isAnalogic = 
            rawMoveX != InputAxis.None
         && rawMoveX == rawMoveZ
         && rawMoveY != InputAxis.None
         && rawMoveY == rawMoveW;

        if(isAnalogic)
        {
            moveX = rawMoveX;
            moveY = rawMoveY;
        }
        else
        {
            moveX = moveY = InputAxis.None;
        }       
        
        Debug.Log("move axes analogic: " + isAnalogic);
    }
    
    
    
    void updateMove()
    {
        if(isAnalogic)
        {
            updateMoveAnalogic();
            return;
        }     

        //We poll move inputs as its a button state.
        isMoveLeft  = mappings.leftThumbLeft .isPressed;
        isMoveRight = mappings.leftThumbRight.isPressed;
        isMoveDown  = mappings.leftThumbDown .isPressed;
        isMoveUp    = mappings.leftThumbUp   .isPressed;

        isMove = isMoveLeft || isMoveRight || isMoveDown || isMoveUp;
        
        // When opposite directions are both pressed, left beats right and down beats up. Each
        // component is -1, 0 or 1.
        move.x = isMoveLeft ? -1 : isMoveRight ? 1 : 0;
        move.y = isMoveDown ? -1 : isMoveUp ? 1 : 0;
    }
    
    void updateMoveAnalogic()
    {
        move.x = Manager.gamepad.getAxisValue(moveX);
        move.y = Manager.gamepad.getAxisValue(moveY);
        
        isMove = !move.approx(Vector2.zero, moveThreshold);
        
        if(isMove) 
        {
            // Reduces the stick to a single direction along its dominant axis. A tie goes
            // vertical: (0.5, -0.5) gives isMoveDown only.
            if(Mathf.Abs(move.x) > Mathf.Abs(move.y)) 
            {
                isMoveLeft  = move.x < 0;
                // Safe to negate because |x| > |y| >= 0 means x is non-zero here.
                isMoveRight = !isMoveLeft;
                isMoveDown  = false;
                isMoveUp    = false;
            }
            else
            {
                isMoveLeft  = false;
                isMoveRight = false;
                isMoveDown  = move.y < 0;
                isMoveUp    = !isMoveDown;
            }
        }
        else
        {
            isMoveLeft  = false;
            isMoveRight = false;
            isMoveDown  = false;
            isMoveUp    = false;
        }
    }
    
    //Switch to default values
    public void resetToDefaults()
    {
        // Unlike init, this sets up move axes whatever the device type.
        mappings = defaultMappings;
        mappings.init();
        
        setupMoveAxes();
    }
    
    //Apply a set of keymaps - may be custom or default, its properties are interpreted on assignment
    public void apply(GamepadMappings _mappings)
    {
        mappings            = _mappings;
        // Marks the set so that init loads it back from settings on the next run.
        mappings.hasData    = true;
        mappings.init();
        
        setupMoveAxes();
    }
    
    //Save this profile in the settings
    public void save() 
    {
        // When the defaults are in use, a new GamepadMappings is stored instead of the default
        // object.
        Manager.settings.data.gamepad = mappings != defaultMappings
            ? mappings
            : new GamepadMappings();
        
        Manager.settings.save();
    }
}
