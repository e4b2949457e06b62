// Stand-in for the game Valheim: the audio manager (GUI mixer group, effects volume), the input
// layer that reads the engine's keys and pointer, and the licence window.
using System.Globalization;
using UnityEngine;
using UnityEngine.Audio;

public class AudioMan : MonoBehaviour
{
    public static AudioMan instance { get; private set; }

    public AudioMixerGroup m_guiMixer;

    internal static void Create()
    {
        var owner = new GameObject("AudioMan");
        owner.SetActive(false);
        AudioMan audio = owner.AddComponent<AudioMan>();
        audio.m_guiMixer = new AudioMixerGroup("GUI");
        DontDestroyOnLoad(owner);
        owner.SetActive(true);
    }

    internal static void ResetStatics() => instance = null;

    private void Awake() => instance = this;

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    /// <summary>The effects volume from the "SfxVolume" preference, 1 when unset or unreadable.</summary>
    public static float GetSFXVolume() =>
        float.TryParse(PlatformPrefs.GetString("SfxVolume", "1"), NumberStyles.Float, CultureInfo.InvariantCulture, out float volume)
            ? Mathf.Clamp01(volume) : 1f;
}

/// <summary>The game's input layer over the engine's; the stand-in has no gamepad.</summary>
public static class ZInput
{
    public static Vector2 pointerPosition => Input.mousePosition;

    public static bool GetKeyDown(KeyCode key, bool logWarning = true) => Input.GetKeyDown(key);

    // Named buttons are gamepad bindings here, and no gamepad is connected.
    public static bool GetButtonDown(string name) => false;

    public static bool GetMouseButtonDown(int button) => Input.GetMouseButtonDown(button);

    public static bool IsGamepadActive() => false;
}

/// <summary>The licence window; the stand-in's scenes do not show one, so declining only closes it.</summary>
public class EulaWindow : MonoBehaviour
{
    public void DeclineButton() => gameObject.SetActive(false);
}
