/*
 * Gives the generic input facade named game keys and typed properties. JUMP is an alias of UP and
 * CROUCH is an alias of DOWN, so the jump and crouch properties read and write the same key state
 * as up and down. Each getter asks the base for the pressed or held state. Each setter pushes a
 * state into the base, so code can inject input as well as read it.
 */
using UnityEngine;

public class GameUserInputFacade : UserInputFacade {

    public const string FIRE      = "fire";
    public const string UP        = "up";
    public const string DOWN      = "down";
    public const string LEFT      = "left";
    public const string RIGHT     = "right";
    public const string QUIT      = "quit";

    /// <summary>
    /// Aliases, not separate keys, so setting JumpPressed also changes what an up query returns.
    /// </summary>
    public const string JUMP      = UP;
    public const string CROUCH    = DOWN;

    /// <summary>
    /// Registers the six distinct keys with the base and pairs up/down and left/right as the two
    /// axes.
    /// </summary>
    public GameUserInputFacade( ) : base( UP, DOWN, LEFT, RIGHT, FIRE, QUIT ) {
        verticalAxisKeys = new string[]{ UP, DOWN };
        horizontalAxisKeys = new string[]{ LEFT, RIGHT };
    }

    public bool FirePressed  {
        get { return KeyPressed( FIRE ); }
        set { OnKeyPressed( FIRE, value ); }
    }

    public bool FireHeld  {
        get { return KeyHeld( FIRE ); }
        set { OnKeyHeld( FIRE, value ); }
    }

    public bool JumpPressed  {
        get { return KeyPressed( JUMP ); }
        set { OnKeyPressed( JUMP, value ); }
    }

    public bool JumpHeld  {
        get { return KeyHeld( JUMP ); }
        set { OnKeyHeld( JUMP, value ); }
    }

    public bool LeftPressed  {
        get { return KeyPressed( LEFT ); }
        set { OnKeyPressed( LEFT, value ); }
    }

    public bool LeftHeld  {
        get { return KeyHeld( LEFT ); }
        set { OnKeyHeld( LEFT, value ); }
    }

    public bool RightPressed  {
        get { return KeyPressed( RIGHT ); }
        set { OnKeyPressed( RIGHT, value ); }
    }

    public bool RightHeld  {
        get { return KeyHeld( RIGHT ); }
        set { OnKeyHeld( RIGHT, value ); }
    }

    public bool CrouchPressed  {
        get { return KeyPressed( CROUCH ); }
        set { OnKeyPressed( CROUCH, value ); }
    }

    public bool CrouchHeld  {
        get { return KeyHeld( CROUCH ); }
        set { OnKeyHeld( CROUCH, value ); }
    }

    public bool QuitPressed {
        get { return KeyPressed( QUIT ); }
        set { OnKeyPressed( QUIT, value ); }
    }

    /// <summary>
    /// True only when exactly one of left or right is active, with pressed or held both counting.
    /// Left held with right pressed gives false, right held alone gives true, and nothing held
    /// gives false.
    /// </summary>
    public bool DirectionInputPresent {
        get {
            bool right = RightPressed || RightHeld;
            bool left  = LeftPressed || LeftHeld;
            if( right ) { return !LeftPressed && !LeftHeld; }
            if( left )  { return !RightPressed && !RightHeld; }
            return false;
        }
    }
}
