/*
 * Pairs a letter with the player who placed it. It converts to and from JSON, where the player is
 * stored only by number.
 */
using SimpleJSON;

public class PlayedTile
{
    private Player player;
    private string letter;

    public PlayedTile()
    {
        player = null;
        letter = string.Empty;
    }

    public PlayedTile(Player player_in, string letter_in)
    {
        player = player_in;
        letter = letter_in;
    }

    public PlayedTile(JSONObject obj, Player player1, Player player2)
    {
        letter = obj["L"];
        // Player number 1 maps to the first player, and every other number maps to the second.
        player = obj["P"].AsInt == 1 ? player1 : player2;
    }

    public Player Player { get { return player; } }
    public string getLetter() { return letter; }

    public JSONObject AsJSONObject
    {
        get
        {
            JSONObject obj = new JSONObject();

            // A tile with no player, such as one made by the parameterless constructor, writes an
            // empty object with neither key.
            if (player == null)
            {
                return obj;
            }

            obj["P"] = player.PlayerNumber;
            obj["L"] = letter;
            return obj;
        }
    }
}
