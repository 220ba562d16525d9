// Stand-in for the game's InputManager (assembly Assembly-CSharp), not the game's code: it answers
// from the input state that the example or a test sets, as the keyboard and mouse would.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class InputManager : MonoBehaviour
{
    public static InputManager instance;

    // keys pressed, held and released this frame
    public readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
    public readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
    public readonly HashSet<KeyCode> released = new HashSet<KeyCode>();
    public Vector2 movement;
    public Vector2 mouse;
    public float scroll;

    private void Awake()
    {
        instance = this;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool KeyDown(KeyCode key) => pressed.Contains(key);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool KeyUp(KeyCode key) => released.Contains(key);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool KeyHold(KeyCode key) => held.Contains(key);

    // the push and pull of an object, here from the scroll wheel
    [MethodImpl(MethodImplOptions.NoInlining)]
    public float KeyPullAndPush() => scroll;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float KeyPullAndPushAnalog() => scroll;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public Vector2 GetMovement() => movement;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetMovementX() => movement.x;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetMovementY() => movement.y;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetScrollY() => scroll;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetMouseX() => mouse.x;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetMouseY() => mouse.y;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public Vector2 GetRawMouseDelta() => mouse;
}
