// Stand-in for the game's TokenBank (assembly Assembly-CSharp), not the game's code: the player's
// tokens, one list entry a token, its value the colour.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class TokenBank : MonoBehaviour
{
    public static TokenBank instance;

    // null until the game reaches its main menu and loads its save
    public List<int> tokens;

    private void Awake()
    {
        instance = this;
    }

    public void Load(params int[] colors)
    {
        tokens = new List<int>(colors);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Reward(int color)
    {
        tokens.Add(color);
    }

    // takes one token of that colour, if there is one
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Redeem(int color)
    {
        return tokens.Remove(color);
    }
}
