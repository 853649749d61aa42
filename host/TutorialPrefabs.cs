// The host's part of the champ tutorials' prefabs (Resources "Prefabs/Tutorials/<the champ's tutorialPrefab>"), which a
// blank placeholder cannot know: each one's ChampTutorial, its opponent, turns and the script of the player's turns
// (each turn's board, racks, and each move's step id, help texts, allowed action and hint).
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using static ChampTutorial;

public static class TutorialPrefabs
{
    /// <summary>Sherlock's tutorial against Alice: a word through the centre, then his first power (Double Next Word)
    /// and a word it doubles.</summary>
    public static void Add()
    {
        ChampTutorial sherlock = Resources.Load<ChampTutorial>("Prefabs/Tutorials/SherlockTutorial");
        Set(sherlock, "opponentId", "alice");
        Set(sherlock, "secondPlayTurnStart", 1);
        Set(sherlock, "cutoffTurnNumber", 2);
        Set(sherlock, "turnScripts", new List<TurnScript>
        {
            new TurnScript
            {
                stepIdsByMove = new List<string> { "FirstWord" },
                boardState = new List<WordOnBoard>(),
                helpTextByMove = Help(new[] { "Hi {name}! I'm Sherlock.", "Play a word through the star in the middle." }),
                validActionByMove = new List<Action> { Action.PlayWord },
                hintTextByMove = new List<string> { "Drag your letters through the star, then tap Play." },
                playerRack = "cathode",
                aiRack = "toeslip",
            },
            new TurnScript
            {
                stepIdsByMove = new List<string> { "DoubleNextWord", "DoubledWord" },
                boardState = new List<WordOnBoard>
                {
                    new WordOnBoard { word = "cat", startingCoord = new BoardCoord { row = 7, col = 6 }, isHorizontal = true, localPlayer = true },
                    new WordOnBoard { word = "toe", startingCoord = new BoardCoord { row = 7, col = 8 }, isHorizontal = false, localPlayer = false },
                },
                helpTextByMove = Help(new[] { "My first power doubles your next word.", "Drag it onto the board." }, new[] { "Now play a word!" }),
                validActionByMove = new List<Action> { Action.UsePower1, Action.PlayWord },
                hintTextByMove = new List<string> { "Use my first power before you play.", "Drag your letters onto the board, then tap Play." },
                playerRack = "sdonuts",
                aiRack = "lipread",
            },
        });
    }

    static List<HelpTextList> Help(params string[][] textsByMove)
    {
        var help = new List<HelpTextList>();
        foreach (string[] texts in textsByMove) help.Add(new HelpTextList { text = new List<string>(texts) });
        return help;
    }

    static void Set(ChampTutorial tutorial, string field, object value)
    {
        typeof(ChampTutorial).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(tutorial, value);
    }
}
