/*
 * Holds the sound effects switch and converts it to and from JSON under "SoundEffects"; a player
 * built without saved settings starts with effects on.
 */
using SimpleJSON;

// The player's settings, saved with the user ("Preferences").
public class Preferences
{
    public bool soundPrefEffects;

    public Preferences()
    {
        soundPrefEffects = true;
    }

    public Preferences(JSONObject obj)
    {
        soundPrefEffects = obj["SoundEffects"].AsBool;
    }

    public JSONObject AsJSONObject
    {
        get
        {
            JSONObject obj = new JSONObject();
            obj["SoundEffects"] = soundPrefEffects;
            return obj;
        }
    }
}
