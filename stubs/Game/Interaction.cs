// Stand-in for the game's own interaction, camera, sound and language types (global namespace, as the
// game has them).
using System;
using UnityEngine;
using UnityEngine.Audio;

public interface IInteractible
{
    bool IsInteractible(Character interactor);
    void Interact(Character interactor);
    void HoverEnter();
    void HoverExit();
    Vector3 Center();
    string GetInteractionText();
    string GetName();
}

public interface IInteractibleConstant : IInteractible
{
    bool IsConstantlyInteractable(Character interactor);
    float GetInteractTime(Character interactor);
    void Interact_CastFinished(Character interactor);
    void CancelCast(Character interactor);
    void ReleaseInteract(Character interactor);
}

/// <summary>The local player's reach for interactibles.</summary>
public class Interaction : MonoBehaviour
{
    public static Interaction instance;
    public float distance = 2f;

    private void Awake() => instance = this;
}

public class MainCamera : MonoBehaviour
{
    public static MainCamera instance;

    private void Awake() => instance = this;
}

public class SFX_Player : MonoBehaviour
{
    public AudioMixerGroup defaultMixerGroup;
}

public class StaticReferences : UnityEngine.Object
{
    public AudioMixerGroup masterMixerGroup;
}

public static class LocalizedText
{
    public enum Language { English, French, Italian, German, SpanishSpain, SpanishLatam, BRPortuguese, Russian, Ukrainian, SimplifiedChinese, TraditionalChinese, Japanese, Korean, Polish, Turkish }

    public static Language CURRENT_LANGUAGE = Language.English;

    public static event Action OnLangugageChanged;

    /// <summary>The game's language setting changes and tells its listeners.</summary>
    public static void SetLanguage(Language language)
    {
        CURRENT_LANGUAGE = language;
        OnLangugageChanged?.Invoke();
    }
}
