/*
 * Drives the game's on-screen interface: it types dialogue one character at a time with a sound
 * per character, binds and shows the two response buttons, refreshes the day label and the five
 * stat bars, and fades ending and pause canvases in or out. One typing coroutine at a time writes
 * into dialogueText, and the public typing flag reports whether it is still running. Hiding the
 * response buttons strips their listeners, so SetResponseCallbacks must run again before they are
 * shown. Scene reload and quit are also exposed for the ending and pause screens.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class UIController : MonoBehaviour
{

    /// <summary>
    /// Called for every typed character without a null check, so it must be assigned before any
    /// dialogue is shown.
    /// </summary>
    public SoundController soundController;
    public DialogueController dialogueController;

    [Header("Dialogue Elements")]
    public TextMeshProUGUI dialogueText;

    [Header("Response Buttons")]
    public GameObject responseButtonParent;
    public Button responseButtonLeftBtn;
    public Button responseButtonRightBtn;
    public TextMeshProUGUI responseTextLeft;
    public TextMeshProUGUI responseTextRight;

    [Header("UI Elements")]
    public TextMeshProUGUI dayText;

    public StatBarUi FortuneBar;
    public StatBarUi FaithBar;
    public StatBarUi MilitaryBar;
    public StatBarUi HealthBar;
    public StatBarUi RespectBar;

    private Coroutine typingCoroutine;
    public float charDelay = 0.03f;
    /// <summary>
    /// True from SetDialogueText until the coroutine finishes or finds nothing to type.
    /// </summary>
    public bool typing = false;

    public bool paused = false;
    public CanvasGroup pauseMenu;
    public float pauseFadeDuration = 0.25f;

    /// <summary>
    /// Clearing the old listeners first means repeated calls replace handlers instead of stacking
    /// them, and a null callback leaves that button doing nothing.
    /// </summary>
    public void SetResponseCallbacks(UnityAction leftCallback, UnityAction rightCallback)
    {
        if (responseButtonLeftBtn != null)
        {
            responseButtonLeftBtn.onClick.RemoveAllListeners();
            if (leftCallback != null) responseButtonLeftBtn.onClick.AddListener(leftCallback);
        }
        if (responseButtonRightBtn != null)
        {
            responseButtonRightBtn.onClick.RemoveAllListeners();
            if (rightCallback != null) responseButtonRightBtn.onClick.AddListener(rightCallback);
        }
    }

    public void SetStatBars(Stats stats)
    {
        FortuneBar.SetStat(stats.fortune);
        FaithBar.SetStat(stats.faith);
        MilitaryBar.SetStat(stats.military);
        HealthBar.SetStat(stats.health);
        RespectBar.SetStat(stats.respect);
    }

    public void SetDayText(int currentDay)
    {
        dayText.text = $"Jour {currentDay}";
    }

    public void SetDialogueText(string text)
    {
        // Stops any unfinished typing first, so two coroutines never append into the same text
        // object.
        if (typingCoroutine != null)
        {
            StopCoroutine(typingCoroutine);
            typingCoroutine = null;
            typing = false;
        }
        typing = true;
        // A null text is typed as an empty string.
        typingCoroutine = StartCoroutine(TypeTextCoroutine(text ?? "", dialogueText));
    }

    private IEnumerator TypeTextCoroutine(string text, TextMeshProUGUI targetTextObject)
    {
        targetTextObject.text = "";
        // Text wrapped in asterisks is shown in italics without them, so "*abc*" becomes italic
        // "abc". A lone "*" trims to empty and ends below.
        if (text.StartsWith('*') && text.EndsWith('*'))
        {
            targetTextObject.fontStyle = FontStyles.Italic;
            text = text.Trim('*');
        }
        else
        {
            targetTextObject.fontStyle = FontStyles.Normal;
        }
        // Nothing to type, so the flags are cleared here and no sound plays.
        if (string.IsNullOrEmpty(text))
        {
            typing = false;
            typingCoroutine = null;
            yield break;
        }

        for (var i = 0; i < text.Length; i++)
        {
            targetTextObject.text += text[i];
            // The speaker name is fetched again for each character, so a speaker change during
            // typing changes the sound. It is null when no dialogue controller is set.
            var character = dialogueController != null ? dialogueController.GetCurrentSpeakingCharacterName() : null;
            soundController.PlayTextSound(character);
            // For example, 100 characters at the default 0.03 seconds take about three seconds.
            yield return new WaitForSeconds(charDelay);
        }

        typing = false;
        typingCoroutine = null;
    }

    public void SetResponseTexts(string leftResponse, string rightResponse)
    {
        responseTextLeft.text = leftResponse;
        responseTextRight.text = rightResponse;
    }

    public void ToggleResponseButtons(bool show)
    {
        // Hiding also strips listeners, so stale callbacks cannot fire when the buttons reappear.
        if (!show) 
        {
            if (responseButtonLeftBtn != null)
            {
                responseButtonLeftBtn.onClick.RemoveAllListeners();
            }
            if (responseButtonRightBtn != null)
            {
                responseButtonRightBtn.onClick.RemoveAllListeners();
            }
        }
        responseButtonParent.SetActive(show);
    }

    // Ending Screen Controller
    public CanvasGroup endingPanel;
    public CanvasGroup goodEndingCanvas;
    public CanvasGroup neutralEndingCanvas;
    public CanvasGroup badEndingCanvas;
    public float fadeDuration = 3f;
    
    public TextMeshProUGUI goodEndingDaysText;
    public TextMeshProUGUI neutralEndingDaysText;
    public TextMeshProUGUI badEndingDaysText;

    public void FadeToBlack()
    {
        StartCoroutine(FadeCanvasGroup(endingPanel, 0f, 1f, fadeDuration));
        // Input is enabled at once, not after the fade, so the panel catches clicks while it is
        // still fading in.
        endingPanel.interactable = true;
        endingPanel.blocksRaycasts = true;
    }


    /// <summary>
    /// Alpha is interpolated by elapsed time over duration. With a duration of 0 the loop never
    /// runs, and the final line sets the end value at once.
    /// </summary>
    private IEnumerator FadeCanvasGroup(CanvasGroup cg, float start, float end, float duration)
    {
        float time = 0;
        cg.alpha = start;
        while (time < duration)
        {
            time += Time.deltaTime;
            cg.alpha = Mathf.Lerp(start, end, time / duration);
            yield return null;
        }
        cg.alpha = end;
    }

    public void ShowEndingCanvas(string endingType, int days)
    {
        CanvasGroup targetCanvas = null;

        // Select canvas based on ending type
        switch (endingType.ToLower())
        {
            case "good":
                targetCanvas = goodEndingCanvas;
                // The days count is shown out of a fixed 30.
                goodEndingDaysText.text = $"Vous avez vu {days}/30 rencontres.";
                break;
            case "neutral":
                targetCanvas = neutralEndingCanvas;
                neutralEndingDaysText.text = $"Vous avez vu {days}/30 rencontres.";
                break;
            case "bad":
                targetCanvas = badEndingCanvas;
                badEndingDaysText.text = $"Vous avez vu {days}/30 rencontres.";
                break;
            default:
                Debug.LogWarning("Unknown ending type: " + endingType);
                // An unknown ending type only logs a warning, so no canvas fades in.
                return;
        }

        if (targetCanvas != null)
        {
            StartCoroutine(FadeCanvasGroup(targetCanvas, 0f, 1f, fadeDuration));
            targetCanvas.interactable = true;
            targetCanvas.blocksRaycasts = true;
        }
    }

    public void QuitGame()
    {
        Application.Quit();
    }

    public void ReloadScene()
    {
        // Reloading by the active scene's name restarts the current level from its initial state.
        Scene currentScene = SceneManager.GetActiveScene();
        SceneManager.LoadScene(currentScene.name);
    }

    public void Pause()
    {
        paused = true;
        StartCoroutine(FadeCanvasGroup(pauseMenu, 0f, 1f, pauseFadeDuration));
        pauseMenu.interactable = true;
        pauseMenu.blocksRaycasts = true;
    }

    public void Unpause()
    {
        paused = false;
        StartCoroutine(FadeCanvasGroup(pauseMenu, 1f, 0f, pauseFadeDuration));
        pauseMenu.interactable = false;
        pauseMenu.blocksRaycasts = false;
    }
}
