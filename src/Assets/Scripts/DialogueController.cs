/*
 * Runs the conversation loop. ReadDialogues loads a JSON database and maps each background tag to
 * a FocusTarget. GetRandomDialogue or GetDialogueById then picks a node, aims the room and camera,
 * spawns its characters and shows its first line. NextDialogue steps through lines, and
 * SelectResponse applies effects and jumps onward. currentDialogue, the parallel character lists
 * and currentSpeakingIndex are shared, so ReadDialogues must run before any pick.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DialogueController : MonoBehaviour
{
    public UIController uiController;
    public GameController gameController;
    public CameraController cameraController;

    public DialogueDatabase dialogueDatabase;
    public string ResourcePath = "Dialogues";

    public DialogueNode currentDialogue;
    /// <summary>
    /// ShowDialogue appends the current id on every line shown, so a three-line node is listed
    /// three times; GetRandomDialogue skips any id found here.
    /// </summary>
    public List<string> usedDialogueIds = new List<string>();
    
    /// <summary>
    /// Indexed by FocusTarget integer value, so the room order must match the enum.
    /// </summary>
    public GameObject[] roomParents;
    public GameObject currentRoom = null;

    /// <summary>
    /// Null until the first node is picked.
    /// </summary>
    FocusTarget? lastBackgroundTarget;
    Coroutine speakingBounceCoroutine;

    /// <summary>
    /// Kept in step with characterBaseLocalPositions: index 0 is the node's first character and
    /// matches the "1:" prefix, and index 1 matches "2:".
    /// </summary>
    List<GameObject> currentCharacterInstances = new List<GameObject>();
    List<Vector3> characterBaseLocalPositions = new List<Vector3>();
    /// <summary>
    /// -1 means nobody is speaking.
    /// </summary>
    int currentSpeakingIndex = -1;

    /// <summary>
    /// The speaker moves along local forward by sin(elapsed × bounceFrequency) × bounceAmplitude,
    /// so the defaults swing ±0.08 units with a period of about 2.09 s (2π / 3).
    /// </summary>
    public float bounceAmplitude = 0.08f;
    public float bounceFrequency = 3f;

    public void ReadDialogues()
    {
        TextAsset dialogueDatabaseJson = Resources.Load<TextAsset>(ResourcePath);
        if (dialogueDatabaseJson == null)
        {
            Debug.LogError("DialogueDatabase resource not found!");
            return;
        }
        string dialogueDatabaseText = dialogueDatabaseJson.text;
        // JsonUtility fills only serialized fields, so the NonSerialized backgroundTarget stays at
        // its default until the loop below sets it.
        dialogueDatabase = JsonUtility.FromJson<DialogueDatabase>(dialogueDatabaseText);
        Debug.Log($"Loaded {dialogueDatabase.dialogues.Count} dialogues from database.");
        
        // watch each dialogue's background tag and convert it → FocusTarget for camera
        foreach (var dialog in dialogueDatabase.dialogues)
        {
            if (string.IsNullOrEmpty(dialog.background))
            {
                dialog.backgroundTarget = FocusTarget.Riche;
                continue;
            }

            // The true argument ignores case, so "riche" and "RICHE" both give FocusTarget.Riche.
            if (System.Enum.TryParse<FocusTarget>(dialog.background, true, out FocusTarget target))
            {
                dialog.backgroundTarget = target;
            }
            else
            {
                Debug.LogWarning($"Invalid background tag '{dialog.background}' in dialogue ID {dialog.id}. Defaulting to Riche.");
                dialog.backgroundTarget = FocusTarget.Riche;
            }
        }
    }

    /// <summary>
    /// Returns 1 after showing the next line, 2 when a reaction node ended and its characters were
    /// destroyed, and 0 when a normal node is on its last line with responses enabled.
    /// </summary>
    public int NextDialogue()
    {
        if (!currentDialogue.IsLastLine())
        {
            currentDialogue.AdvanceLine();
            ShowDialogue();
            return 1; // Advanced to next line
        }
        
        // else, destroy the character
        // BUT only for node that are reaction (or else, this mean the conversation
        // perpetually ended and then we shouldn't destroy anything except when the player gives a random order)
        if (currentDialogue.type == "reaction")
        {
            // Destroyed objects compare equal to null in Unity, which the null checks in
            // StopSpeakingBounce and the loop test in BounceCoroutine rely on.
            GameObject.FindGameObjectsWithTag("CharaInstance").ToList()
                        .ForEach(obj => Destroy(obj));
            return 2;
        }
        else
        {
            // normal node: if we've reached the last line, enable responses and return 0
            if (currentDialogue.IsLastLine())
            {
                uiController.ToggleResponseButtons(true);
                return 0; // No more lines, responses are handled through SelectResponse
            }
        }
        return 0; // No more lines
    }

    /// <summary>
    /// Shows the current line: the speaker prefix is parsed and removed, the speaker bounces, and
    /// on the final line of a node with responses the first two responses are bound to the buttons.
    /// </summary>
    public void ShowDialogue()
    {
        // If this line is prefixed with "1:" or "2:", switch the active character for bounce/SFX.
        string rawLine = currentDialogue.GetLine();
        string cleaned;
        // "2:Hello" gives speakerIndex 1 and cleaned "Hello". The index is checked against the
        // instances ShowCharacter spawned, so those must exist first.
        int speakerIndex = ParseSpeakerFromLine(rawLine, out cleaned);
        SetSpeakingCharacter(speakerIndex);

        uiController.SetDialogueText(cleaned);

        usedDialogueIds.Add(currentDialogue.id);

        // Show responses if this is the last line and responses exist
        if (currentDialogue.responses != null && currentDialogue.responses.Count > 0 && currentDialogue.IsLastLine())
        {
            uiController.ToggleResponseButtons(true);
            // Set only the first two responses to the buttons (or fewer if less available)
            var leftResponse = currentDialogue.responses.Count > 0 ? currentDialogue.responses[0] : null;
            var rightResponse = currentDialogue.responses.Count > 1 ? currentDialogue.responses[1] : null;

            // Update UI
            uiController.SetResponseTexts(
                leftResponse != null ? leftResponse.text : "",
                rightResponse != null ? rightResponse.text : ""
            );

            // Hook buttons (second one only if exists)
            uiController.SetResponseCallbacks(
                leftResponse != null ? () => SelectResponse(leftResponse) : null,
                rightResponse != null ? () => SelectResponse(rightResponse) : null
            );
        }
        else
        {
            uiController.ToggleResponseButtons(false);
        }
    }

    // Evaluate a dialogue node's conditions against current game state
    bool EvaluateConditions(DialogueNode node)
    {
        // A null node never qualifies, and a node without conditions always does. Otherwise every
        // condition must pass, and the check stops at the first failure.
        if (node == null)
            return false;
        if (node.conditions == null || node.conditions.Count == 0)
            return true;

        foreach (var c in node.conditions)
        {
            if (!EvaluateCondition(c))
                return false;
        }
        return true;
    }

    /// <summary>
    /// A null or untyped condition counts as met; types are lowercased first, so "Day_GT" is
    /// handled like "day_gt".
    /// </summary>
    bool EvaluateCondition(Condition cond)
    {
        if (cond == null || string.IsNullOrEmpty(cond.type))
            return true;

        var type = cond.type.ToLowerInvariant();

        switch (type)
        {
            // With value 3 on day 3, day_gt fails and day_gte passes.
            case "day_gt":
                // day strictly greater than N
                return gameController.currentDay > cond.value;
            case "day_gte":
                // day >= N
                return gameController.currentDay >= cond.value;
            case "day_lt":
                // day strictly less than N
                 return gameController.currentDay < cond.value;
            case "day_lte":
                // day <= N
                return gameController.currentDay <= cond.value;

            // Stat checks read the stat named by cond.stat; the flag checks below use cond.flag
            // and ignore value.
            case "stat_gt":
                return gameController.GetStat(cond.stat) > cond.value;
            case "stat_gte":
                return gameController.GetStat(cond.stat) >= cond.value;
            case "stat_lt":
                return gameController.GetStat(cond.stat) < cond.value;
            case "stat_lte":
                return gameController.GetStat(cond.stat) <= cond.value;

            case "flag_set":
                return gameController.HasFlag(cond.flag);
            case "flag_not_set":
                return !gameController.HasFlag(cond.flag);

            default:
                Debug.LogWarning($"Unknown condition type '{cond.type}' on dialogue '{currentDialogue?.id ?? "?"}'. Treating as satisfied.");
                return true;
        }
    }

    /// <summary>
    /// Returns 1 after starting a random qualifying node, or 0 when the database is empty or
    /// nothing qualifies.
    /// </summary>
    public int GetRandomDialogue()
    {
        if (dialogueDatabase.dialogues.Count == 0)
        {
            Debug.LogError("Dialogue database is empty.");
            return 0;
        }

        // candidates = not reactions, conditions satisfied, not already used
        var candidates = dialogueDatabase.dialogues
            .Where(d => !string.Equals(d.type, "reaction", System.StringComparison.OrdinalIgnoreCase)
                        && EvaluateConditions(d)
                        && !usedDialogueIds.Contains(d.id)
            )
            .ToList();

        if (candidates.Count == 0)
        {
            Debug.LogError("No valid dialogues available (all are reactions).");
            return 0;
        }
        
        // try to avoid picking a dialogue with the same background as last time
        List<DialogueNode> filteredCandidates = candidates;
        // If the last background was Riche and the candidates have Riche, Riche and another
        // background, only the third remains; if all three were Riche, the whole list stays.
        if (lastBackgroundTarget.HasValue)
        {
            var nonSame = candidates
                .Where(d => d.backgroundTarget != lastBackgroundTarget.Value)
                .ToList();
            if (nonSame.Count > 0)
            {
                filteredCandidates = nonSame;
            }
            else
            {
                Debug.Log("All candidate dialogues have the same background as the last one. Allowing repetition.");
            }
        }

        System.Random rand = new System.Random();
        int index = rand.Next(filteredCandidates.Count);
        currentDialogue = filteredCandidates[index];
        // Resetting the cursor makes a reused node start from its first line.
        currentDialogue.Reset();
        lastBackgroundTarget = currentDialogue.backgroundTarget;
        // currentRoom must be set before ShowCharacter, which searches it for spawn points.
        currentRoom = roomParents[(int)currentDialogue.backgroundTarget];
        cameraController.SetFocus(currentDialogue.backgroundTarget);
        ShowCharacter();
        ShowDialogue();
        return 1;
    }

    // Optional: explicit dialogue start by ID; reactions can be triggered this way.
    public void GetDialogueById(string id)
    {
        // Find returns the first node with an exactly matching id, or null. This path skips
        // conditions, used ids and the reaction filter.
        var node = dialogueDatabase.dialogues.Find(d => d.id == id);
        if (node != null)
        {
            currentDialogue = node;
            currentDialogue.Reset();
            lastBackgroundTarget = currentDialogue.backgroundTarget;
            currentRoom = roomParents[(int)currentDialogue.backgroundTarget];
            cameraController.SetFocus(currentDialogue.backgroundTarget);
            ShowCharacter();
            ShowDialogue();
        }
        else
        {
            Debug.LogError($"Dialogue with ID {id} not found.");
        }
    }
    
    /// <summary>
    /// Destroys the old tagged characters and spawns one or two prefabs named after the node's
    /// characters at tagged points in currentRoom. Nodes with no characters, or more than two,
    /// spawn nothing.
    /// </summary>
    public void ShowCharacter()
    {
        // Clear tracking for new encounter
        currentCharacterInstances.Clear();
        characterBaseLocalPositions.Clear();
        currentSpeakingIndex = -1;
        // The lists are already empty, so this only stops a running bounce.
        StopSpeakingBounce();

        // Find the character instances by tag and destroy them.
        GameObject.FindGameObjectsWithTag("CharaInstance").ToList()
                    .ForEach(obj => Destroy(obj));
        if (currentDialogue.characters != null && currentDialogue.characters.Count == 1)
        {
            // Only direct children of the room are searched for the solo point.
            GameObject point = Helper.FindChildByTag(currentRoom, "CharaSoloPoint");
            if (point != null)
            {
                // A missing prefab is logged and replaced by a default one.
                GameObject prefab = Resources.Load<GameObject>("Personnages/Prefab/" + currentDialogue.characters[0]);
                if (prefab == null)
                {
                    Debug.LogError($"Character prefab \"{currentDialogue.characters[0]}\" not found!");
                    prefab = Resources.Load<GameObject>("Personnages/Prefab/Religion_Naif");
                }
                GameObject instance = Instantiate(prefab, point.transform);
                instance.transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.Euler(90f, 0f, 0f));
                currentCharacterInstances.Add(instance);
                characterBaseLocalPositions.Add(instance.transform.localPosition);
            }
        }
        else if (currentDialogue.characters != null && currentDialogue.characters.Count == 2)
        {
            List<GameObject> points = Helper.FindChildrenByTag(currentRoom, "CharaDuoPoint");
            // Duo points are searched through all descendants. The first two found, in depth-first
            // order, get characters 0 and 1, and fewer than two points spawn nobody.
            if (points != null && points.Count > 1)
            {
                GameObject prefab1 = Resources.Load<GameObject>("Personnages/Prefab/" + currentDialogue.characters[0]);
                GameObject prefab2 = Resources.Load<GameObject>("Personnages/Prefab/" + currentDialogue.characters[1]);
                if (prefab1 == null)
                {
                    Debug.LogError($"Character prefab \"{currentDialogue.characters[0]}\" not found!");
                    prefab1 = Resources.Load<GameObject>("Personnages/Prefab/Religion_Naif");
                }
                if (prefab2 == null)
                {
                    Debug.LogError($"Character prefab \"{currentDialogue.characters[1]}\" not found!");
                    prefab2 = Resources.Load<GameObject>("Personnages/Prefab/Religion_Shady");
                }
                GameObject instance1 = Instantiate(prefab1, points[0].transform);
                GameObject instance2 = Instantiate(prefab2, points[1].transform);
                instance1.transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.Euler(90f, 0f, 0f));
                instance2.transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.Euler(90f, 0f, 0f));
                currentCharacterInstances.Add(instance1);
                characterBaseLocalPositions.Add(instance1.transform.localPosition);
                currentCharacterInstances.Add(instance2);
                characterBaseLocalPositions.Add(instance2.transform.localPosition);
            }
        }
    }

    /// <summary>
    /// Effects are applied in list order before the buttons are hidden and the next node, if any,
    /// starts.
    /// </summary>
    public void SelectResponse(Response response)
    {
        if (response.effects != null)
        {
            foreach (var effect in response.effects)
            {
                gameController.ApplyEffect(effect);
            }
        }
        uiController.ToggleResponseButtons(false);
        if (!string.IsNullOrEmpty(response.nextNodeId))
        {
            GetDialogueById(response.nextNodeId);
        }
        else
        {
            // No next dialogue: clear the text
            uiController.SetDialogueText("");
        }
    }

    /// <summary>
    /// Returns the characters entry at currentSpeakingIndex, which is also the prefab name, or
    /// null; for characters [A, B] and index 1 it returns B.
    /// </summary>
    public string GetCurrentSpeakingCharacterName()
    {
        // If no dialogue or no character list, nothing should speak
        if (currentDialogue == null)
            return null;

        // If there are no characters at all, no speaker
        if (currentDialogue.characters == null)
            return null;

        // If our selected speaker index is outside the list bounds, nothing should speak
        if (currentSpeakingIndex < 0 || currentSpeakingIndex >= currentDialogue.characters.Count)
            return null;

        return currentDialogue.characters[currentSpeakingIndex];
    }

    /// <summary>
    /// Returns 0 or 1 for a "1:" or "2:" prefix, 0 for an unprefixed non-narrator line in a solo
    /// node, and -1 otherwise; cleanedLine gets the text to display.
    /// </summary>
    int ParseSpeakerFromLine(string rawLine, out string cleanedLine)
    {
        cleanedLine = rawLine ?? "";
        if (string.IsNullOrEmpty(rawLine)) return -1;

        // Ignore narrator/action lines.
        string trimmed = rawLine.Trim();
        // After trimming, a narrator line is wrapped in asterisks, such as "*sighs*".
        bool isNarrator = trimmed.Length >= 2 && trimmed.StartsWith("*") && trimmed.EndsWith("*");

        // Speaker markers, e.g. "1:Bonjour" / "2:Le vin..." (but NOT "1: ...")
        string t = rawLine.TrimStart();
        // The colon must follow the digit directly: "  1:Bonjour" gives 0 and "Bonjour", while
        // "3:x" or "1 :x" fall through.
        if (t.Length >= 2 && t[1] == ':')
        {
            char c = t[0];
            if (c == '1' || c == '2')
            {
                int idx = c - '1';
                cleanedLine = t.Substring(2).TrimStart();
                return idx;
            }
        }

        // Solo dialogues don't need "1:" prefixes.
        if (currentDialogue != null && currentDialogue.characters != null && currentDialogue.characters.Count == 1)
        {
            // Solo narrator lines keep their original text and have no speaker.
            if (isNarrator) return -1;
            cleanedLine = t;
            return 0;
        }

        // In nodes with zero or two characters, an unprefixed line is shown unchanged.
        cleanedLine = rawLine;
        return -1;
    }

    /// <summary>
    /// An index past the spawned instances, such as 1 in a solo node, leaves nobody speaking.
    /// </summary>
    void SetSpeakingCharacter(int index)
    {
        StopSpeakingBounce();

        if (index < 0 || index >= currentCharacterInstances.Count)
        {
            currentSpeakingIndex = -1;
            return;
        }

        currentSpeakingIndex = index;
        GameObject instance = currentCharacterInstances[index];
        if (instance != null)
        {
            speakingBounceCoroutine = StartCoroutine(BounceCoroutine(instance.transform, index));
        }
    }

    /// <summary>
    /// Ends the bounce and puts each tracked character back at its base; the count check keeps the
    /// two lists aligned.
    /// </summary>
    void StopSpeakingBounce()
    {
        if (speakingBounceCoroutine != null)
        {
            StopCoroutine(speakingBounceCoroutine);
            speakingBounceCoroutine = null;
        }

        // Reset any prior bounce offsets
        for (int i = 0; i < currentCharacterInstances.Count; i++)
        {
            var instance = currentCharacterInstances[i];
            if (instance != null && i < characterBaseLocalPositions.Count)
            {
                instance.transform.localPosition = characterBaseLocalPositions[i];
            }
        }
    }

    System.Collections.IEnumerator BounceCoroutine(Transform t, int index)
    {
        // Positions come from a fixed base each frame, so offsets never accumulate.
        Vector3 baseLocal = index < characterBaseLocalPositions.Count ? characterBaseLocalPositions[index] : t.localPosition;
        float elapsed = 0f;
        
        // The coroutine runs until it is stopped or the transform is destroyed
        while (t != null)
        {
            // At elapsed 0.5 s with defaults, the offset is sin(1.5) × 0.08 ≈ 0.08.
            elapsed += Time.deltaTime;
            float offset = Mathf.Sin(elapsed * bounceFrequency) * bounceAmplitude;
            t.localPosition = baseLocal + Vector3.forward * offset;
            yield return null;
        }
    }
}
