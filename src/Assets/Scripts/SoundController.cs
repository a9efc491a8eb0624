/*
 * Plays the game's audio. Music starts looping in Start, and a talk sound is replayed with a pitch
 * shaped per character. A ding can also be replayed at a chosen pitch. Both dictionaries are keyed
 * by character name, and a missing or empty name falls back to pitch 1 with no random spread.
 */
using UnityEngine;
using System.Collections.Generic;

public class SoundController: MonoBehaviour
{
    public AudioSource talkSource;
    public AudioSource musicSource;
    public AudioSource dingSource;

    public void Start()
    {
        if (musicSource != null)
        {
            musicSource.loop = true;
            musicSource.Play();
        }
    }
    // Per-character pitch tweaks for talk SFX.
    public Dictionary<string, float> CharacterPitchOffsets = new Dictionary<string, float>
    {
        {"Religion_Nonne", 0.15f},
        {"Religion_Naif", -0.15f},
        {"Religion_Shady", -0.4f},
        {"Noble_fetard", 0.1f},
        {"Noble_Karen", 0.6f},
        {"Noble_joufflu", -0.35f},
        {"Pauvre_Mere", 0.2f},
        {"Pauvre_fermier", -0.15f},
        {"Pauvre_aubergiste", -0.3f},
        {"Militaire_Général", -0.5f},
        {"Militaire_Garde", -0.3f},
        {"Militaire_Enfant", 0.4f}
    };

    /// <summary>
    /// Half-width of a uniform spread around the bias: bias 0.15 with deviation 0.25 gives a pitch
    /// between 0.9 and 1.4.
    /// </summary>
    public Dictionary<string, float> CharacterPitchDeviation = new Dictionary<string, float>
    {
        {"Religion_Nonne", 0.25f},
        {"Religion_Naif", 0.3f},
        {"Religion_Shady", 0.45f},
        {"Noble_fetard", 0.5f},
        {"Noble_Karen", 0.4f},
        {"Noble_joufflu", 0.15f},
        {"Pauvre_Mere", 0.3f},
        {"Pauvre_fermier", 0.20f},
        {"Pauvre_aubergiste", 0.25f},
        {"Militaire_Général", 0.5f},
        {"Militaire_Garde", 0.3f},
        {"Militaire_Enfant", 0.45f}
    };

    // characterName: optional speaker name to pick a per-character pitch bias
    public void PlayTextSound(string characterName)
    {
        if (talkSource == null) return;

        // Defaults when the character has no entry
        float pitchBias = 0f;
        float pitchDeviation = 0f;

        if (!string.IsNullOrEmpty(characterName))
        {
            if (!CharacterPitchOffsets.TryGetValue(characterName, out pitchBias))
            {
                pitchBias = 0f;
            }
            if(!CharacterPitchDeviation.TryGetValue(characterName, out pitchDeviation))
            {
                pitchDeviation = 0f;
            }
        }

        // Stop then Play restarts the clip each call, so quick successive lines cut off the
        // previous sound rather than overlapping.
        talkSource.Stop();
        // A deviation of 0 yields 0, leaving only the bias.
        float randomDeviation = UnityEngine.Random.Range(-pitchDeviation, pitchDeviation);
        talkSource.pitch = 1f + pitchBias + randomDeviation;
        talkSource.Play();
    }

    public void PlayDingSound(float pitch = 1f)
    {
        if (dingSource == null) return;

        dingSource.Stop();
        dingSource.pitch = pitch;
        dingSource.Play();
    }
}
