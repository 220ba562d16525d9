// Stand-in for the game's MenuCursor (assembly Assembly-CSharp), not the game's code: the menu's
// own cursor, which a timer can hide for a while.
using UnityEngine;

public class MenuCursor : MonoBehaviour
{
    public static MenuCursor instance;
    public float hideTimer;

    private void Awake()
    {
        instance = this;
    }

    public void OverrideHide(float time)
    {
        hideTimer = time;
    }

    public void OverrideHideReset()
    {
        hideTimer = 0f;
    }

    private void Update()
    {
        hideTimer = Mathf.Max(0f, hideTimer - Time.deltaTime);
    }
}
