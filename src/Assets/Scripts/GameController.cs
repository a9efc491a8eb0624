/*
 * Runs a day-by-day dialogue loop. Start loads the dialogues, draws the stat bars and day, and
 * opens the starting event. In Update, each release of Jump advances the dialogue; a result of 2
 * ends the day, updates the overflow streak and draws a random dialogue for the next day. Dialogue
 * effects come in through ApplyEffect, which either changes one of the five stats within the Stats
 * bounds or records a flag. TriggerEnding picks the ending canvas either from the sign of the stat
 * overflow or from the stat average.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;

// manage phases of game, store player stats and apply effects to them
public class GameController : MonoBehaviour
{
    public UIController uiController;
    public DialogueController dialogueController;
    public Stats playerStats = new Stats(); // Player stats, default values are set in the Stats constructor.
    public int currentDay = 0;
    // if stats are too high or too low for too long, the game will end with a "Stats overflown" ending
    public int endByStatMaxDelay = 4;
    /// <summary>
    /// Counts consecutive day ends on which StatOverflows was nonzero; any day without overflow
    /// resets it to 0.
    /// </summary>
    public int endByStatCurrent = 0; 
    public int highThreshold = 70;
    public int lowThreshold = 30; 
    public bool ended = false;
    public List<string> flags = new List<string>();
    public string startingEvent = "start";

    void Start()
    {
        dialogueController.ReadDialogues();
        uiController.SetStatBars(playerStats);
        uiController.SetDayText(currentDay);
        dialogueController.GetDialogueById(startingEvent);
    }

    void Update()
    {
        if (Input.GetButtonUp("Jump") // Each line or each order is a skip (of the type)
            && !ended
            && !uiController.paused
            && !uiController.typing)
        {
            int result = dialogueController.NextDialogue();
            // are we ending a day? (are we destroying all characters?)
            if (result == 2)
            {
                currentDay++;
                uiController.SetDayText(currentDay);
                // stats check
                if (playerStats.StatOverflows() == 0)
                {
                    endByStatCurrent = 0;
                }
                else
                {
                    endByStatCurrent += 1;
                }
                // The test is strictly greater, so with the default delay of 4 the ending fires on
                // the fifth overflowing day in a row.
                if (endByStatCurrent > endByStatMaxDelay)
                {
                    // Set before TriggerEnding so that later Jump releases are ignored once an
                    // ending is shown.
                    ended = true;
                    TriggerEnding("overflow");
                }
                else
                {
                    // day check
                    int found = dialogueController.GetRandomDialogue();
                    // A result of 0 from GetRandomDialogue is taken to mean no dialogue is left,
                    // which ends the game on the stat average.
                    if (found == 0)
                    {
                        ended = true;
                        TriggerEnding("moyenne");
                    }
                }
            }
        }
        else // or pause
        if (Input.GetButtonUp("Cancel"))
        {
            if (uiController.paused)
            {
                uiController.Unpause();
            }
            else
            {
                uiController.Pause();
            }
            
        }
    }

    public void TriggerEnding(string endingType)
    {
        uiController.FadeToBlack();
        if (endingType == "moyenne")
        {
            // Both thresholds are inclusive: with the defaults, an average of 70 is good, 30 is
            // bad, and anything strictly between is neutral.
            if (playerStats.AverageStat() >= highThreshold)
            {
                uiController.ShowEndingCanvas("good", currentDay);
            }
            else if (playerStats.AverageStat() <= lowThreshold)
            {
                uiController.ShowEndingCanvas("bad", currentDay);
            }
            else
            {
                uiController.ShowEndingCanvas("neutral", currentDay);
            }
        } else if (endingType == "overflow")
        {
            // Only the sign matters here; a result of 0 shows no canvas after the fade. From
            // Update this branch follows a day whose check was nonzero.
            if (playerStats.StatOverflows() > 0)
            {
                uiController.ShowEndingCanvas("good", currentDay);
            } else if (playerStats.StatOverflows() < 0)
            {
                uiController.ShowEndingCanvas("bad", currentDay);
            }
        }
    }

    public void ApplyEffect(Effect effect)
    {
        if (effect.type == "modify_stat")
        {
            switch (effect.target)
            {
                case "fortune":
                    // The sum is clamped to the Stats bounds, so with a maxStat of 100, a fortune
                    // of 95 plus 10 becomes 100.
                    playerStats.fortune = Mathf.Clamp(playerStats.fortune + effect.value, playerStats.minStat, playerStats.maxStat);
                    break;
                case "health":
                    playerStats.health = Mathf.Clamp(playerStats.health + effect.value, playerStats.minStat, playerStats.maxStat);
                    break;
                case "respect":
                    playerStats.respect = Mathf.Clamp(playerStats.respect + effect.value, playerStats.minStat, playerStats.maxStat);
                    break;
                case "faith":
                    playerStats.faith = Mathf.Clamp(playerStats.faith + effect.value, playerStats.minStat, playerStats.maxStat);
                    break;
                case "military":
                    playerStats.military = Mathf.Clamp(playerStats.military + effect.value, playerStats.minStat, playerStats.maxStat);
                    break;
                default:
                    // An unknown target changes nothing, but the bars below are still refreshed.
                    Debug.Log("Unknown stat target: " + effect.target);
                    break;
            }
            uiController.SetStatBars(playerStats);
        }
        else if (effect.type == "set_flag")
        {
            // Effect types other than modify_stat and set_flag are ignored.
            AddFlag(effect.flag);
        }
    }

    // stat helper
    public int GetStat(string statName)
    {
        if (string.IsNullOrEmpty(statName))
            return 0;

        // Matching ignores case here, while ApplyEffect needs exact lowercase targets; an unknown
        // or empty name returns 0, the same as a stat at 0.
        switch (statName.ToLowerInvariant())
        {
            case "fortune": return playerStats.fortune;
            case "health": return playerStats.health;
            case "respect": return playerStats.respect;
            case "faith": return playerStats.faith;
            case "military": return playerStats.military;
            default: return 0;
        }
    }

    // flag helper
    public bool HasFlag(string flag)
    {
        if (string.IsNullOrEmpty(flag))
            return false;

        // Recreates the list if it is null, so that callers never see an exception.
        if (flags == null)
            flags = new List<string>();

        return flags.Contains(flag);
    }

    public void AddFlag(string flag)
    {
        if (string.IsNullOrEmpty(flag))
            return;

        if (flags == null)
            flags = new List<string>();

        // Keeps each flag at most once, so the list works as a set.
        if (!flags.Contains(flag))
            flags.Add(flag);
    }
}
