using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The engine's stand-in holds static state: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The game as the program joins it: the scenes of example/, its input lines, and the data in src/Assets/Resources.
public class GameTests
{
    /// <summary>
    /// These are expression-bodied, so each read goes back through Scenes rather than keeping an
    /// instance from an earlier scene load.
    /// </summary>
    static UIController UI => Scenes.UI;
    static DialogueController Dialogue => Scenes.Dialogue;
    static Stats PlayerStats => Scenes.Game.playerStats;

    // The menu, then "Jouer": the game scene on the dialogue "start".
    static void Play()
    {
        // Each number clicks the shown button of that rank, counting from 1. "1" is "Jouer", as J1
        // checks.
        Scenes.Start();
        Scenes.Step("1");
    }

    // Through the start's lines to its first response: its reaction shows.
    static void ToReaction()
    {
        // Each empty line is a Jump. As J4 shows, two of them bring up the responses, and "1" then
        // picks "Baisser les impôts".
        Play();
        Scenes.Step("");
        Scenes.Step("");
        Scenes.Step("1");
    }

    /// <summary>
    /// The names of the objects tagged CharaInstance under that room's parent, which is looked up
    /// by the enum's integer value.
    /// </summary>
    static string[] Characters(FocusTarget room) =>
        Helper.FindChildrenByTag(Dialogue.roomParents[(int)room], "CharaInstance").Select(chara => chara.name).ToArray();

    /// <summary>
    /// The label of each clickable in the order the numbers refer to, so the label at position n is
    /// clicked by "n+1".
    /// </summary>
    static string[] Labels() => Scenes.Clickable().Select(shown => shown.label.text).ToArray();

    /// <summary>
    /// Debug writes its log, warnings and errors to Console.Error, so the writer is swapped in for
    /// the length of the action. The finally block puts the real one back even when an assertion
    /// inside the action throws.
    /// </summary>
    static string Logged(Action action)
    {
        var error = Console.Error;
        var log = new StringWriter();
        Console.SetError(log);
        try { action(); }
        finally { Console.SetError(error); }
        return log.ToString();
    }

    /// <summary>
    /// background and backgroundTarget come from the same room, so the string and the enum agree.
    /// The node has one character and one line.
    /// </summary>
    static DialogueNode Node(string id, FocusTarget room, params Condition[] conditions) => new DialogueNode
    {
        id = id, type = "normal", background = room.ToString(), backgroundTarget = room, conditions = conditions.ToList(),
        characters = new List<string> { "Pauvre_fermier" }, lines = new List<string> { "Bonjour." },
    };

    [Fact]
    public void J1_MenuPlayLoadsTheGameSceneWithADingAndQuitEnds()
    {
        Scenes.Start();
        // Kept before the click so that, after GameScene loads, the check still reads the menu's
        // own ding source.
        var ding = Scenes.Menu.dingSource;
        Assert.Equal(new[] { "Jouer", "Quitter" }, Labels());
        Scenes.Step("1");
        Assert.True(ding.isPlaying);
        Assert.Equal("GameScene", SceneManager.GetActiveScene().name);

        Scenes.Start();
        // Application.Quit only ever sets the static flag, so it is cleared here to see this
        // click's effect and not one left by an earlier test.
        Application.quitRequested = false;
        Scenes.Step("2");
        Assert.True(Application.quitRequested);
    }

    [Fact]
    public void J2_GameStartsOnDayZeroWithTheStartDialogueInTheRicheRoom()
    {
        Play();
        Assert.Equal("Jour 0", UI.dayText.text);
        // A stat of 50 out of a maximum of 100 fills half of the 288 width, which gives 144.
        Assert.All(new[] { UI.FortuneBar, UI.HealthBar, UI.RespectBar, UI.FaithBar, UI.MilitaryBar }, bar => Assert.Equal(144f, bar.statBar.sizeDelta.x));
        Assert.Equal("start", Dialogue.currentDialogue.id);
        var soloPoint = Helper.FindChildByTag(Dialogue.roomParents[(int)FocusTarget.Riche], "CharaSoloPoint");
        Assert.Equal("Noble_joufflu", Helper.FindChildByTag(soloPoint, "CharaInstance").name);
    }

    [Fact]
    public void J3_LinesAreTypedWithTheSpeakersSoundAndJumpWaitsForTheTyping()
    {
        Play();
        Assert.Equal("Un noble bedonnant entre dans la salle du trône.", UI.dialogueText.text);
        Assert.Equal(FontStyles.Italic, UI.dialogueText.fontStyle);
        Assert.Equal(1f, Scenes.Sound.talkSource.pitch);

        // The release is queued and becomes GetButtonUp during the next RunFrame only. After that
        // one frame, the next line has started typing at its first letter.
        Input.ReleaseButton("Jump");
        Engine.RunFrame(Scenes.FrameTime);
        Assert.True(UI.typing);
        Assert.Equal("B", UI.dialogueText.text);
        Assert.Equal(FontStyles.Normal, UI.dialogueText.fontStyle);
        Assert.True(Scenes.Sound.talkSource.isPlaying);
        // The pitch falls somewhere between 0.5 and 0.8.
        Assert.InRange(Scenes.Sound.talkSource.pitch, 1f - 0.35f - 0.15f, 1f - 0.35f + 0.15f);

        Input.ReleaseButton("Jump");
        // This Jump arrives while the line is still typing. After settling, the second line stands
        // in full, not a third.
        Scenes.Settle();
        Assert.Equal("Bienvenue, gouverneur ! La ville attend vos décisions.", UI.dialogueText.text);
        var speaker = Helper.FindChildrenByTag(Dialogue.roomParents[(int)FocusTarget.Riche], "CharaInstance")[0].transform;
        // Recorded once the line is typed, so the speaker's z is seen to change during one later
        // frame.
        float height = speaker.localPosition.z;
        Engine.RunFrame(Scenes.FrameTime);
        Assert.NotEqual(height, speaker.localPosition.z);

        UI.SetDialogueText("**");
        Assert.False(UI.typing);
    }

    [Fact]
    public void J4_AResponseAppliesItsEffectsAndShowsItsReaction()
    {
        Play();
        Scenes.Step("");
        Scenes.Step("");
        Assert.Equal(new[] { "Baisser les impôts", "Refuser" }, Labels());
        Scenes.Step("1");
        // From 50, this response takes fortune down 10 and respect up 10. The bar becomes 40/100 ×
        // 288 = 115.2 wide.
        Assert.Equal((40, 60), (PlayerStats.fortune, PlayerStats.respect));
        Assert.Equal(40f / 100f * 288f, UI.FortuneBar.statBar.sizeDelta.x);
        Assert.True(Scenes.Game.HasFlag("impots_baisses"));
        Assert.Equal("Voilà qui est sage ! Les nobles s'en souviendront.", UI.dialogueText.text);
        // A reaction shows no buttons, so only a Jump moves on.
        Assert.Empty(Labels());
    }

    [Fact]
    public void J5_AfterAReactionANewDayBringsAnEncounterInAnotherRoom()
    {
        ToReaction();
        Scenes.Step("");
        Assert.Equal("Jour 1", UI.dayText.text);
        Assert.Empty(Characters(FocusTarget.Riche));
        var encounter = Dialogue.currentDialogue;
        Assert.Equal("normal", encounter.type);
        Assert.NotEqual(FocusTarget.Riche, encounter.backgroundTarget);
        Assert.Equal(encounter.characters, Characters(encounter.backgroundTarget));
        // The camera's unit forward vector dotted with the focus position. This only goes above
        // 9.9 when the camera faces that room's focus point.
        var forward = Scenes.Camera.transform.rotation * Vector3.forward;
        Assert.True(Vector3.Dot(forward, Scenes.Camera.focusTransforms[(int)encounter.backgroundTarget].position) > 9.9f);
    }

    [Fact]
    public void J6_WhenNoEncounterIsLeftTheEndingFollowsTheAverage()
    {
        Play();
        // Clicks the first button when one is shown and otherwise jumps. The 100-step bound stops
        // a game that never ends.
        for (int i = 0; i < 100 && !Scenes.Game.ended; i++) Scenes.Step(Labels().Length > 0 ? "1" : "");
        // Strictly between the thresholds that the good/bad theory tests at 70 and 30, so the
        // ending is the neutral one.
        Assert.InRange(PlayerStats.AverageStat(), 30.1f, 69.9f);
        Assert.Equal(1f, UI.endingPanel.alpha);
        Assert.Contains($"Fin neutre : Vous avez vu {Scenes.Game.currentDay}/30 rencontres.", Scenes.Screen());
        Assert.Equal(new[] { "Rejouer", "Quitter" }, Labels());

        // Once the ending is shown, a Jump no longer moves the day on.
        string day = UI.dayText.text;
        Scenes.Step("");
        Assert.Equal(day, UI.dayText.text);
    }

    [Fact]
    public void J7_CancelPausesAndBlocksJumpUntilResumed()
    {
        Play();
        string line = UI.dialogueText.text;
        // "esc" releases Cancel. While paused, a Jump leaves the current line as it is.
        Scenes.Step("esc");
        Assert.Equal(1f, UI.pauseMenu.alpha);
        Scenes.Step("");
        Assert.Equal(line, UI.dialogueText.text);
        Scenes.Step("esc");
        Assert.Equal(0f, UI.pauseMenu.alpha);

        // The pause menu's "Reprendre" resumes with a ding, and Jump works again after it.
        Scenes.Step("esc");
        Assert.Equal(new[] { "Reprendre", "Quitter" }, Labels());
        Scenes.Step("1");
        Assert.True(Scenes.Sound.dingSource.isPlaying);
        Assert.Equal(0f, UI.pauseMenu.alpha);
        Scenes.Step("");
        Assert.NotEqual(line, UI.dialogueText.text);
    }

    [Fact]
    public void J8_RestartFromTheEndingBeginsAtDayZeroAndQuitFromPauseEnds()
    {
        ToReaction();
        Scenes.Step("");
        // The ending is forced, and after settling its first button, "Rejouer", is clicked.
        // Fortune was 40 after the reaction, so reading 50 shows the stats were reset.
        Scenes.Game.TriggerEnding("moyenne");
        Scenes.Settle();
        Scenes.Step("1");
        Assert.Equal("Jour 0", UI.dayText.text);
        Assert.Equal(50, PlayerStats.fortune);
        Assert.Equal("start", Dialogue.currentDialogue.id);

        Application.quitRequested = false;
        Scenes.Step("esc");
        // In the pause menu, "2" is "Quitter".
        Scenes.Step("2");
        Assert.True(Application.quitRequested);
    }

    [Fact]
    public void J9_TheCameraTurnsSmoothlyTowardTheFocusedRoom()
    {
        Play();
        Scenes.Camera.SetFocus(FocusTarget.Croyant);
        Engine.RunFrame(Scenes.FrameTime);
        // After one frame, the forward z lies between 0 and 0.99, so the camera has turned only
        // part of the way. Once settled, it faces almost straight along −z.
        Assert.InRange((Scenes.Camera.transform.rotation * Vector3.forward).z, 0f, 0.99f);
        Scenes.Settle();
        Assert.True((Scenes.Camera.transform.rotation * Vector3.forward).z < -0.999f);
    }

    [Fact]
    public void J10_AStatBarIsAsWideAsItsStatOverTheMaximum()
    {
        Play();
        // 25 out of 100 gives 25/100 × 288 = 72 wide, and the height of 28 is unchanged. With a
        // maximum of 50, the same 25 fills 144.
        UI.FortuneBar.SetStat(25);
        Assert.Equal((72f, 28f), (UI.FortuneBar.statBar.sizeDelta.x, UI.FortuneBar.statBar.sizeDelta.y));
        UI.FortuneBar.SetMaxStat(50);
        UI.FortuneBar.SetStat(25);
        Assert.Equal(144f, UI.FortuneBar.statBar.sizeDelta.x);
    }

    [Fact]
    public void J11_MusicLoopsAndTheDingPlaysAtThePitchGiven()
    {
        Play();
        Assert.True(Scenes.Sound.musicSource.loop && Scenes.Sound.musicSource.isPlaying);
        // A speaker with no known voice leaves the talk pitch at 1.
        Scenes.Sound.PlayTextSound("Inconnu");
        Assert.Equal(1f, Scenes.Sound.talkSource.pitch);
        Scenes.Sound.PlayDingSound(1.5f);
        Assert.Equal(1.5f, Scenes.Sound.dingSource.pitch);
        Assert.True(Scenes.Sound.dingSource.isPlaying);
    }

    [Theory]
    [InlineData("day_gt", false)]
    [InlineData("day_gte", true)]
    [InlineData("day_lt", false)]
    [InlineData("day_lte", true)]
    [InlineData("stat_gt", false)]
    [InlineData("stat_gte", true)]
    [InlineData("stat_lt", false)]
    [InlineData("stat_lte", true)]
    [InlineData("flag_set", true)]
    [InlineData("flag_not_set", false)]
    [InlineData("inconnu", true)]
    public void EachConditionTypeDecidesWhetherAnEncounterCanCome(string type, bool met)
    {
        Play();
        // Day 2 with value 2, fortune 50 with value 50, and the flag set. Strict comparisons fail,
        // inclusive ones pass, and an unknown type is logged and counts as met.
        Scenes.Game.currentDay = 2;
        Scenes.Game.AddFlag("drapeau");
        var condition = new Condition { type = type, stat = "fortune", flag = "drapeau", value = type.StartsWith("day") ? 2 : 50 };
        Dialogue.dialogueDatabase.dialogues = new List<DialogueNode> { Node("seule", FocusTarget.Pauvre, condition) };
        // With a single candidate, GetRandomDialogue gives 1 when that node can come and 0 when
        // none can.
        string log = Logged(() => Assert.Equal(met ? 1 : 0, Dialogue.GetRandomDialogue()));
        Assert.Equal(type == "inconnu", log.Contains("Unknown condition type 'inconnu'"));
    }

    [Fact]
    public void EffectsAreClampedSetFlagsAndAnUnknownStatIsLogged()
    {
        Play();
        // 50 + 80 = 130 is clamped to 100, and faith then goes 100 − 150 = −50, clamped to 0. The
        // bars come out 288 and 0 wide.
        foreach (string stat in new[] { "fortune", "health", "respect", "faith", "military" })
            Scenes.Game.ApplyEffect(new Effect { type = "modify_stat", target = stat, value = 80 });
        Scenes.Game.ApplyEffect(new Effect { type = "modify_stat", target = "faith", value = -150 });
        Scenes.Game.ApplyEffect(new Effect { type = "set_flag", flag = "drapeau" });
        // The unknown stat is logged, and no stat takes its +10.
        string log = Logged(() => Scenes.Game.ApplyEffect(new Effect { type = "modify_stat", target = "beauté", value = 10 }));
        Assert.Equal(new[] { 100, 100, 100, 0, 100 }, new[] { PlayerStats.fortune, PlayerStats.health, PlayerStats.respect, PlayerStats.faith, PlayerStats.military });
        Assert.Equal((288f, 0f), (UI.MilitaryBar.statBar.sizeDelta.x, UI.FaithBar.statBar.sizeDelta.x));
        Assert.True(Scenes.Game.HasFlag("drapeau"));
        Assert.Contains("Unknown stat target: beauté", log);
    }

    [Theory]
    [InlineData(70, "Bonne fin")]
    [InlineData(30, "Mauvaise fin")]
    public void TheAverageStatAtItsThresholdsChoosesAGoodOrBadEnding(int value, string ending)
    {
        Play();
        // Every stat at 70 averages 70 and every stat at 30 averages 30, so both thresholds are
        // inclusive. The count reads 0 because the game is still on day 0.
        PlayerStats.fortune = PlayerStats.health = PlayerStats.respect = PlayerStats.faith = PlayerStats.military = value;
        Scenes.Game.TriggerEnding("moyenne");
        Scenes.Settle();
        Assert.Contains($"{ending} : Vous avez vu 0/30 rencontres.", Scenes.Screen());
    }

    [Theory]
    [InlineData(100, "Bonne fin")]
    [InlineData(0, "Mauvaise fin")]
    public void AStatAtItsLimitForMoreThanTheDelayInARowEndsTheGame(int value, string ending)
    {
        ToReaction();
        // After the reaction no stat is at a limit, so the next day sets the counter back to 0
        // even though it was already at the delay.
        Scenes.Game.endByStatCurrent = Scenes.Game.endByStatMaxDelay;
        Scenes.Step("");
        Assert.Equal(0, Scenes.Game.endByStatCurrent);

        PlayerStats.health = value;
        // With the counter one below the delay, it takes two more days with health at the limit to
        // pass it.
        Scenes.Game.endByStatCurrent = Scenes.Game.endByStatMaxDelay - 1;
        for (int day = 0; day < 2; day++)
        {
            Assert.False(Scenes.Game.ended);
            // Returns the dialogue to "start_oui" so that each empty line moves to a new day. Day
            // 1 plus these two gives the 3 encounters in the ending text.
            Dialogue.GetDialogueById("start_oui");
            Scenes.Settle();
            Scenes.Step("");
        }
        Assert.True(Scenes.Game.ended);
        Assert.Contains($"{ending} : Vous avez vu 3/30 rencontres.", Scenes.Screen());
    }

    [Fact]
    public void SpeakerMarkersPickTheDuoSpeakerAndNarrationHasNone()
    {
        Play();
        var said = new List<(string, string)> { (Dialogue.GetCurrentSpeakingCharacterName(), UI.dialogueText.text) };
        Scenes.Step("");
        said.Add((Dialogue.GetCurrentSpeakingCharacterName(), UI.dialogueText.text));
        Dialogue.GetDialogueById("couvent");
        // Each pass settles so the line is fully typed, records it, then jumps to the next line.
        for (int line = 0; line < 3; line++, Scenes.Step(""))
        {
            Scenes.Settle();
            said.Add((Dialogue.GetCurrentSpeakingCharacterName(), UI.dialogueText.text));
        }
        Assert.Equal(new (string, string)[]
        {
            (null, "Un noble bedonnant entre dans la salle du trône."),
            ("Noble_joufflu", "Bienvenue, gouverneur ! La ville attend vos décisions."),
            ("Religion_Nonne", "Le toit du couvent s'effondre, gouverneur."),
            ("Religion_Shady", "Et il nous faudrait aussi du vin. Pour la messe, bien sûr."),
            (null, "La nonne lui lance un regard noir."),
        }, said);
        // The duo points hold the characters in the order the node lists them.
        var duoPoints = Helper.FindChildrenByTag(Dialogue.roomParents[(int)FocusTarget.Croyant], "CharaDuoPoint");
        Assert.Equal(new[] { "Religion_Nonne", "Religion_Shady" }, duoPoints.Select(point => Helper.FindChildByTag(point, "CharaInstance").name));
    }

    [Fact]
    public void TheNextEncounterLeavesOutReactionsSeenAndUnmetOnesAndPrefersAnotherRoom()
    {
        Play();
        var reaction = Node("réaction", FocusTarget.Militaire);
        reaction.type = "reaction";
        var dialogues = new List<DialogueNode>
        {
            Node("ici", FocusTarget.Riche), reaction, Node("vu", FocusTarget.Militaire),
            Node("plus tard", FocusTarget.Militaire, new Condition { type = "day_gte", value = 9 }), Node("même salle", FocusTarget.Riche),
        };
        Dialogue.dialogueDatabase.dialogues = dialogues;
        // Clears what has been seen, stands in the "ici" room (Riche), marks the given ids as
        // seen, and returns the chosen id, or null when GetRandomDialogue finds none.
        string NextAfterHere(params string[] seen)
        {
            Dialogue.usedDialogueIds.Clear();
            Dialogue.GetDialogueById("ici");
            Dialogue.usedDialogueIds.AddRange(seen);
            return Dialogue.GetRandomDialogue() == 1 ? Dialogue.currentDialogue.id : null;
        }
        // The reaction, the seen node and the one needing day 9 are all left out, so the same-room
        // node is the only choice.
        Assert.Equal("même salle", NextAfterHere("vu"));
        dialogues.Add(Node("ailleurs", FocusTarget.Croyant));
        // Once a node in another room exists it wins every time. Ten tries are made because the
        // pick is random.
        for (int i = 0; i < 10; i++) Assert.Equal("ailleurs", NextAfterHere("vu"));
        Assert.Null(NextAfterHere("vu", "même salle", "ailleurs"));
    }

    [Fact]
    public void AnUnknownBackgroundTagIsLoggedAndBecomesRiche()
    {
        Play();
        // Written beside the build output, where Resources.Load looks for the path plus ".json".
        // ResourcePath therefore takes the name without its extension.
        File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Inconnu.json"),
            "{ \"dialogues\": [ { \"id\": \"a\", \"background\": \"Cuisine\" }, { \"id\": \"b\", \"background\": \"Pauvre\" } ] }");
        Dialogue.ResourcePath = "Inconnu";
        string log = Logged(Dialogue.ReadDialogues);
        Assert.Contains("Invalid background tag 'Cuisine'", log);
        Assert.Equal(new[] { FocusTarget.Riche, FocusTarget.Pauvre }, Dialogue.dialogueDatabase.dialogues.Select(node => node.backgroundTarget));
    }

    [Fact]
    public void AMissingCharacterPrefabIsLoggedAndAFallbackStandsIn()
    {
        Play();
        // "Inconnu" has no prefab, so Resources.Load returns null for it, the miss is logged, and
        // fallback characters fill the solo and duo places.
        var solo = Node("seul", FocusTarget.Pauvre);
        var duo = Node("duo", FocusTarget.Croyant);
        solo.characters = new List<string> { "Inconnu" };
        duo.characters = new List<string> { "Inconnu", "Inconnu" };
        Dialogue.dialogueDatabase.dialogues.AddRange(new[] { solo, duo });
        string log = Logged(() => Dialogue.GetDialogueById("seul"));
        Assert.Contains("Character prefab \"Inconnu\" not found!", log);
        Assert.Equal(new[] { "Religion_Naif" }, Characters(FocusTarget.Pauvre));
        Dialogue.GetDialogueById("duo");
        Assert.Equal(new[] { "Religion_Naif", "Religion_Shady" }, Characters(FocusTarget.Croyant));
    }
}
