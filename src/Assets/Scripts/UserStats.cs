/// <summary>
/// Keeps a user's lifetime game and word counters. They are loaded from and saved to JSON under
/// matching keys and changed only through the Register methods. A saved MovesMade value, when
/// present, replaces both WordsPlayed and TurnsPlayed at load. The RegisterGameCompleted calls
/// split each finished game into won, tied or lost.
/// </summary>
public class UserStats
{
    private User user;

    private int gamesWon;
    private int gamesLost;
    private int gamesTied;
    private int gamesCompleted;
    private int gamesStarted;
    private int gamesParticipated;
    private int gamesResigned;
    private string bestWord;
    private int bestWordScore;

    public int WordsPlayed { get; private set; }
    public int TurnsPlayed { get; private set; }

    public UserStats(User _user)
    {
        user = _user;
        gamesWon = 0;
        gamesLost = 0;
        gamesTied = 0;
        gamesCompleted = 0;
        gamesStarted = 0;
        gamesParticipated = 0;
        gamesResigned = 0;
        bestWord = string.Empty;
        bestWordScore = 0;
        WordsPlayed = 0;
        TurnsPlayed = 0;
        tutorialGamesPlayed = 0;
    }

    public UserStats(User _user, SimpleJSON.JSONObject obj)
    {
        user = _user;
        gamesWon = obj["GamesWon"];
        gamesLost = obj["GamesLost"];
        gamesTied = obj["GamesTied"];
        gamesCompleted = obj["GamesCompleted"];
        gamesStarted = obj["GamesStarted"];
        gamesParticipated = obj["GamesParticipated"];
        gamesResigned = obj["GamesResigned"];
        bestWord = obj["BestWord"];
        bestWordScore = obj["BestWordScore"];
        WordsPlayed = obj["WordsPlayed"];
        TurnsPlayed = obj["TurnsPlayed"];
        // When MovesMade reads as true, its value overrides both counters. It is never written
        // back, so after the next save only the WordsPlayed and TurnsPlayed keys remain.
        if (obj["MovesMade"])
        {
            WordsPlayed = obj["MovesMade"];
            TurnsPlayed = WordsPlayed;
        }
        tutorialGamesPlayed = obj["TutorialGamesPlayed"];
    }

    public int tutorialGamesPlayed { get; private set; }
    public SimpleJSON.JSONObject AsJSONObject
    {
        get
        {
            SimpleJSON.JSONObject obj = new SimpleJSON.JSONObject();
            obj["GamesWon"] = gamesWon;
            obj["GamesLost"] = gamesLost;
            obj["GamesTied"] = gamesTied;
            obj["GamesCompleted"] = gamesCompleted;
            obj["GamesStarted"] = gamesStarted;
            obj["GamesParticipated"] = gamesParticipated;
            obj["GamesResigned"] = gamesResigned;
            obj["BestWord"] = bestWord;
            obj["BestWordScore"] = bestWordScore;
            obj["WordsPlayed"] = WordsPlayed;
            obj["TurnsPlayed"] = TurnsPlayed;
            obj["TutorialGamesPlayed"] = tutorialGamesPlayed;
            return obj;
        }
    }

    /// <summary>
    /// winLossStatus is either the winner's user id or "draw"; any other value counts as a loss.
    /// Every call raises gamesCompleted, so through this method completed equals won plus tied plus
    /// lost.
    /// </summary>
    public void RegisterGameCompleted(string winLossStatus)
    {
        gamesCompleted++;
        if (winLossStatus == user.UserId)
        {
            //Player is the winner
            gamesWon++;
        }
        else if (winLossStatus == "draw")
        {
            //There is no winner
            gamesTied++;
        }
        else
        {
            //Player is the loser
            gamesLost++;
        }
    }

    /// <summary>
    /// Every participation is counted, but it counts as started only when player 1 has a user and
    /// that user is this same User object.
    /// </summary>
    public void RegisterGameParticipated(Game game)
    {
        gamesParticipated++;
        Player player1 = game.getPlayerNumber(1);
        if (player1.HasUser && player1.User == user)
        {
            gamesStarted++;
        }
    }

    public void RegisterGameResigned()
    {
        gamesResigned++;
    }

    /// <summary>
    /// The best word is replaced only on a strictly higher score, so a tie keeps the earlier word.
    /// </summary>
    public void RegisterWordPlayed(string word, int score)
    {
        WordsPlayed++;
        if (score > bestWordScore)
        {
            bestWord = word;
            bestWordScore = score;
        }
    }

    /// <summary>
    /// Turns are counted separately from words, so turns that play no word still raise this
    /// counter.
    /// </summary>
    public void RegisterTurnPlayed()
    {
        TurnsPlayed++;
    }

    public void RegisterTutorialGameStarted()
    {
        tutorialGamesPlayed++;
    }
}
