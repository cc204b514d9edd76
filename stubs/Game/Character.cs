// Stand-in for the game's own character types (global namespace, as the game has them): the local
// character, its data (dead, passed out), its item refs and its input.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character : MonoBehaviour
{
    public static Character localCharacter;
    public static List<Character> AllCharacters = new List<Character>();

    public CharacterData data = new CharacterData();
    public CharacterRefs refs = new CharacterRefs();
    internal bool isLocal;

    public bool IsLocal => isLocal;

    /// <summary>The body's centre, a metre above the feet.</summary>
    public Vector3 Center => transform.position + Vector3.up;

    private void Awake()
    {
        AllCharacters.Add(this);
        refs.items = GetComponent<CharacterItems>();
    }

    private void OnDestroy()
    {
        AllCharacters.Remove(this);
        if (localCharacter == this) localCharacter = null;
    }
}

public class CharacterData
{
    public bool dead;
    public bool fullyPassedOut;
}

public class CharacterRefs
{
    public CharacterItems items;
}

public class CharacterItems : MonoBehaviour
{
    public Optionable<byte> currentSelectedSlot = Optionable<byte>.None;

    public void EquipSlot(Optionable<byte> slot)
    {
        currentSelectedSlot = slot;
    }
}

/// <summary>The game samples the player's movement every frame.</summary>
public class CharacterInput : MonoBehaviour
{
    public Vector2 movementInput;

    private void Update() => Sample();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Sample()
    {
        movementInput = new Vector2((Input.GetKey(KeyCode.D) ? 1f : 0f) - (Input.GetKey(KeyCode.A) ? 1f : 0f),
                                    (Input.GetKey(KeyCode.W) ? 1f : 0f) - (Input.GetKey(KeyCode.S) ? 1f : 0f));
    }

    public void ResetInput()
    {
        movementInput = Vector2.zero;
    }
}

/// <summary>The game locks and hides the cursor every frame while playing.</summary>
public class CursorHandler : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }
}
