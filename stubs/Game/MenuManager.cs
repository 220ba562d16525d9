// Stand-in for the game's MenuManager and MenuPage (assembly Assembly-CSharp), not the game's
// code: Escape opens a menu page and closes it again, and the cursor stays free while it is open.
using UnityEngine;

public class MenuManager : MonoBehaviour
{
    public static MenuManager instance;

    // a closed page is destroyed and stays here, so it compares equal to null
    public MenuPage currentMenuPage;

    private void Awake()
    {
        instance = this;
    }

    private void Update()
    {
        if (InputManager.instance.KeyDown(KeyCode.Escape))
        {
            if (currentMenuPage == null) currentMenuPage = new GameObject("Menu Page").AddComponent<MenuPage>();
            else Destroy(currentMenuPage.gameObject);
        }
        if (currentMenuPage != null) CursorManager.instance.Unlock(0.1f);
    }
}

public class MenuPage : MonoBehaviour { }
