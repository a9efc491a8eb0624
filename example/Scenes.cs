// The engine's part, done in code: builds the menu and the game scene as the editor would, wires each script's
// fields to its objects, and plays them a frame at a time from the terminal's input. The tests build the game here too.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Keeps the loaded scene's controllers and buttons in static fields: Start loads the menu, then
/// each Step acts on what the last Screen printed. Loading a scene runs BuildMenu or BuildGame,
/// which replace the buttons list.
/// </summary>
public static class Scenes
{
    public const string MenuScene = "Menu";
    /// <summary>
    /// With SettleTime at 4 seconds, each Settle runs at least 4 / 0.02 = 200 frames.
    /// </summary>
    public const float FrameTime = 0.02f;
    // longer than the longest fade (UIController.fadeDuration)
    public const float SettleTime = 4f;

    /// <summary>
    /// Set by BuildMenu and BuildGame. After a later load destroys their objects, each one compares
    /// equal to null, so Screen's UI check fails again once the menu is back.
    /// </summary>
    public static MenuController Menu;
    public static GameController Game;
    public static DialogueController Dialogue;
    public static UIController UI;
    public static SoundController Sound;
    public static CameraController Camera;
    /// <summary>
    /// Every button made by AddButton, in creation order. The list is cleared on each scene build,
    /// so the numbers only ever refer to the loaded scene.
    /// </summary>
    static readonly List<(Button button, TextMeshProUGUI label)> buttons = new List<(Button, TextMeshProUGUI)>();
    /// <summary>
    /// Reads Sound when clicked, not when built, so the ding plays on the SoundController of the
    /// scene that is loaded at that time.
    /// </summary>
    static readonly UnityAction ding = () => Sound.PlayDingSound();

    public static void Start()
    {
        // Registering only stores the builders. LoadScene then runs BuildMenu at once, and
        // Settle's frames call the new behaviours' Start methods.
        SceneManager.AddScene(MenuScene, BuildMenu);
        SceneManager.AddScene("GameScene", BuildGame);
        SceneManager.LoadScene(MenuScene);
        Settle();
    }

    // One line of input: empty releases Jump (space), "esc" releases Cancel (Escape), a number clicks the button shown under it.
    public static void Step(string input)
    {
        // Taken before acting, so a number matches the list that the previous Screen printed. Text
        // that is not a number, or a number out of range, changes nothing, but the frames still
        // run.
        var shown = Clickable();
        // A released button only shows in GetButtonUp during the next frame, which is the first
        // frame of Settle.
        if (input == "") Input.ReleaseButton("Jump");
        else if (input == "esc") Input.ReleaseButton("Cancel");
        else if (int.TryParse(input, out int number) && number >= 1 && number <= shown.Count) shown[number - 1].button.onClick.Invoke();
        Settle();
    }

    // Frames until the text is typed and a fade has had time to end.
    public static void Settle()
    {
        // On the menu UI is null, so this is exactly 200 frames. In the game it keeps going past 4
        // seconds for as long as UI.typing stays true.
        for (float time = 0; time < SettleTime || (UI != null && UI.typing); time += FrameTime) Engine.RunFrame(FrameTime);
    }

    // The buttons that can be clicked now: active, on no canvas that is hidden or not interactable.
    public static List<(Button button, TextMeshProUGUI label)> Clickable() => buttons.Where(shown => Shows(shown.button.transform)).ToList();

    /// <summary>
    /// Walks from the button up through each parent. One inactive object, or one CanvasGroup with
    /// alpha at or below 0 or not interactable, hides it. Groups made by Group start at alpha 0, so
    /// the pause and ending buttons stay hidden until shown.
    /// </summary>
    static bool Shows(Transform transform)
    {
        for (; transform != null; transform = transform.parent)
        {
            var group = transform.gameObject.GetComponent<CanvasGroup>();
            if (!transform.gameObject.activeSelf || (group != null && (group.alpha <= 0 || !group.interactable))) return false;
        }
        return true;
    }

    public static string Screen()
    {
        var screen = new StringBuilder($"\n== {SceneManager.GetActiveScene().name} ==\n");
        if (UI != null)
        {
            screen.AppendLine(UI.dayText.text);
            foreach (var bar in new[] { UI.FortuneBar, UI.HealthBar, UI.RespectBar, UI.FaithBar, UI.MilitaryBar })
                screen.AppendLine($"{bar.gameObject.name,-10} {new string('#', (int)(bar.statBar.sizeDelta.x / bar.Width * 20)),-20} {bar.Stat}");
            // the rooms are equally far from the camera: it faces the one most ahead
            var forward = Camera.transform.rotation * Vector3.forward;
            // The camera's object is built at the origin, so a room's offset is its direction.
            // Facing (0,0,1), the rooms at (0,0,10), (10,0,0), (0,0,-10) and (-10,0,0) score 10,
            // 0, -10 and 0, and the first one is picked.
            var room = Camera.focusTransforms.OrderByDescending(focus => Vector3.Dot(forward, focus.position - Camera.transform.position)).First().gameObject;
            screen.AppendLine($"Salle : {room.name} | " + string.Join(", ", Helper.FindChildrenByTag(room, "CharaInstance").Select(chara => chara.name)));
            // ANSI escapes turn italic on and back off around the dialogue text.
            screen.AppendLine(UI.dialogueText.fontStyle == FontStyles.Italic ? $"\x1b[3m{UI.dialogueText.text}\x1b[0m" : UI.dialogueText.text);
            if (UI.pauseMenu.alpha > 0) screen.AppendLine("Pause");
            foreach (var (canvas, days) in new[] { (UI.goodEndingCanvas, UI.goodEndingDaysText), (UI.neutralEndingCanvas, UI.neutralEndingDaysText), (UI.badEndingCanvas, UI.badEndingDaysText) })
                if (canvas.alpha > 0) screen.AppendLine($"{canvas.gameObject.name} : {days.text}");
        }
        var shown = Clickable();
        // Numbered from 1, which is the numbering Step expects.
        for (int i = 0; i < shown.Count; i++) screen.AppendLine($"[{i + 1}] {shown[i].label.text}");
        return screen.ToString();
    }

    static void BuildMenu()
    {
        // Without this, buttons of the destroyed scene would keep their numbers and stay
        // clickable.
        buttons.Clear();
        Menu = new GameObject("Menu").AddComponent<MenuController>();
        Menu.dingSource = Menu.gameObject.AddComponent<AudioSource>();
        // The listeners run in the order given, so the ding plays before Play or Quit.
        AddButton(Menu.transform, "Jouer", out _, Menu.PlayDing, Menu.Play);
        AddButton(Menu.transform, "Quitter", out _, Menu.PlayDing, Menu.Quit);
    }

    static void BuildGame()
    {
        buttons.Clear();
        Sound = new GameObject("Son").AddComponent<SoundController>();
        Sound.talkSource = Sound.gameObject.AddComponent<AudioSource>();
        Sound.musicSource = Sound.gameObject.AddComponent<AudioSource>();
        Sound.dingSource = Sound.gameObject.AddComponent<AudioSource>();
        Camera = new GameObject("Caméra").AddComponent<CameraController>();
        Dialogue = new GameObject("Dialogues").AddComponent<DialogueController>();
        UI = new GameObject("UI").AddComponent<UIController>();
        Game = new GameObject("Jeu").AddComponent<GameController>();
        Game.uiController = UI;
        Game.dialogueController = Dialogue;
        Dialogue.uiController = UI;
        Dialogue.gameController = Game;
        Dialogue.cameraController = Camera;
        UI.soundController = Sound;
        UI.dialogueController = Dialogue;

        // four rooms around the camera, in FocusTarget's order, each with the points where the characters stand
        Dialogue.roomParents = new GameObject[4];
        Camera.focusTransforms = new Transform[4];
        for (int i = 0; i < 4; i++)
        {
            // Room i takes FocusTarget's name for i and stands at index i in both arrays.
            var room = Child(null, ((FocusTarget)i).ToString());
            // The room is 10 units out, turned 90° per index: i = 1 gives (10,0,0), and i = 2
            // gives (0,0,-10).
            room.transform.localPosition = Quaternion.Euler(0, 90 * i, 0) * (Vector3.forward * 10);
            Child(room.transform, "Solo").tag = "CharaSoloPoint";
            Child(room.transform, "Gauche").tag = "CharaDuoPoint";
            // This duo point sits one level deeper than the others, under Estrade.
            Child(Child(room.transform, "Estrade").transform, "Droite").tag = "CharaDuoPoint";
            Dialogue.roomParents[i] = room;
            Camera.focusTransforms[i] = room.transform;
        }

        var canvas = Child(null, "Canvas").transform;
        UI.dayText = Text(canvas, "Jour");
        UI.FortuneBar = Bar(canvas, "Fortune");
        UI.HealthBar = Bar(canvas, "Santé");
        UI.RespectBar = Bar(canvas, "Respect");
        UI.FaithBar = Bar(canvas, "Foi");
        UI.MilitaryBar = Bar(canvas, "Militaire");
        UI.dialogueText = Text(canvas, "Dialogue");
        UI.responseButtonParent = Child(canvas, "Réponses");
        // These two buttons get no listener here.
        UI.responseButtonLeftBtn = AddButton(UI.responseButtonParent.transform, "Gauche", out UI.responseTextLeft);
        UI.responseButtonRightBtn = AddButton(UI.responseButtonParent.transform, "Droite", out UI.responseTextRight);
        UI.pauseMenu = Group(canvas, "Pause");
        AddButton(UI.pauseMenu.transform, "Reprendre", out _, ding, UI.Unpause);
        AddButton(UI.pauseMenu.transform, "Quitter", out _, ding, UI.QuitGame);
        UI.endingPanel = Group(canvas, "Fondu au noir");
        UI.goodEndingCanvas = Ending(canvas, "Bonne fin", out UI.goodEndingDaysText);
        UI.neutralEndingCanvas = Ending(canvas, "Fin neutre", out UI.neutralEndingDaysText);
        UI.badEndingCanvas = Ending(canvas, "Mauvaise fin", out UI.badEndingDaysText);
    }

    /// <summary>
    /// Each ending panel starts hidden and holds its day-count text and its own replay and quit
    /// buttons.
    /// </summary>
    static CanvasGroup Ending(Transform parent, string name, out TextMeshProUGUI daysText)
    {
        var ending = Group(parent, name);
        daysText = Text(ending.transform, "Rencontres");
        AddButton(ending.transform, "Rejouer", out _, ding, UI.ReloadScene);
        AddButton(ending.transform, "Quitter", out _, ding, UI.QuitGame);
        return ending;
    }

    /// <summary>
    /// A null parent leaves the object at the root.
    /// </summary>
    static GameObject Child(Transform parent, string name)
    {
        var child = new GameObject(name);
        child.transform.parent = parent;
        return child;
    }

    static TextMeshProUGUI Text(Transform parent, string name) => Child(parent, name).AddComponent<TextMeshProUGUI>();

    static CanvasGroup Group(Transform parent, string name)
    {
        var group = Child(parent, name).AddComponent<CanvasGroup>();
        group.alpha = 0;
        return group;
    }

    static StatBarUi Bar(Transform parent, string name)
    {
        var bar = Child(parent, name).AddComponent<StatBarUi>();
        bar.statBar = Child(bar.transform, "Barre").AddComponent<RectTransform>();
        return bar;
    }

    /// <summary>
    /// The label is both the object's name and the shown text. Registering the button here is what
    /// gives it a number on the screen.
    /// </summary>
    static Button AddButton(Transform parent, string label, out TextMeshProUGUI text, params UnityAction[] clicks)
    {
        var button = Child(parent, label).AddComponent<Button>();
        text = Text(button.transform, "Texte");
        text.text = label;
        foreach (var click in clicks) button.onClick.AddListener(click);
        buttons.Add((button, text));
        return button;
    }
}
