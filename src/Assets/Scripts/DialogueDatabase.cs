/// <summary>
/// Serializable data that JsonUtility fills from the dialogue JSON: a database of nodes, each with
/// speakers, lines, conditions and responses carrying effects. DialogueNode also keeps a private
/// line cursor that DialogueController moves with Reset, AdvanceLine and GetLine.
/// </summary>
[System.Serializable]
public class DialogueDatabase
{
    public System.Collections.Generic.List<DialogueNode> dialogues;
}

[System.Serializable]
public class DialogueNode
{
    public string id;

    // "normal" or "reaction"
    public string type;

    public System.Collections.Generic.List<string> characters;
    public System.Collections.Generic.List<string> lines;

    public System.Collections.Generic.List<Condition> conditions;

    public System.Collections.Generic.List<Response> responses;
    // "Riche", "Religion", "Noble", "Pauvre", "Militaire"
    public string background;
    // automatically done @ ReadDialogues() 
    [System.NonSerialized]
    public FocusTarget backgroundTarget;
    /// <summary>
    /// Private and not marked SerializeField, so JsonUtility leaves it at 0.
    /// </summary>
    int lineIndex = 0;

    public void Reset()
    {
        lineIndex = 0;
    }

    public string GetLine()
    {
        // Indexes lines directly, so calling past the end throws.
        return lines[lineIndex];
    }

    public void AdvanceLine()
    {
        lineIndex++;
    }

    public bool HasMoreLines()
    {
        return lineIndex < lines.Count;
    }

    public bool IsLastLine()
    {
        // With three lines this is true only at index 2.
        return lineIndex == lines.Count - 1;
    }
}

[System.Serializable]
public class Response
{
    public string text;
    public string nextNodeId;
    public System.Collections.Generic.List<Effect> effects;
}

[System.Serializable]
public class Effect
{
    public string type;
    public string target;
    public int value;
    public string flag;
}

[System.Serializable]
public class Condition
{
    public string type;
    public string stat;
    public string flag;
    public int value;
}
