using SimpleJSON;

// What a triggered passive did for a player, kept until the player has seen it
public class ActionTaken
{
    private int powerNumber;
    private Champ champ;
    private string message;

    public ActionTaken(int _powerNumber, Champ _champ, string _message)
    {
        powerNumber = _powerNumber;
        champ = _champ;
        message = _message;
    }

    public ActionTaken(JSONObject obj, Champ _champ)
    {
        powerNumber = obj["PowerNumber"].AsInt;
        champ = _champ;
        message = obj["Message"];
    }

    public JSONObject AsJSONObject
    {
        get
        {
            JSONObject obj = new JSONObject();
            obj["PowerNumber"] = powerNumber;
            obj["Message"] = message;
            return obj;
        }
    }
}
