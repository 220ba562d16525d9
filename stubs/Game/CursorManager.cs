// Stand-in for the game's CursorManager (assembly Assembly-CSharp), not the game's code: the game
// keeps its cursor locked and hidden, except while an unlock timer runs.
using System.Runtime.CompilerServices;
using UnityEngine;

public class CursorManager : MonoBehaviour
{
    public static CursorManager instance;
    public float unlockTimer;

    private void Awake()
    {
        instance = this;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Unlock(float time)
    {
        unlockTimer = time;
    }

    private void Update()
    {
        if (unlockTimer > 0f)
        {
            unlockTimer -= Time.deltaTime;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
        else
        {
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }
    }
}
