/*
 * Records playing a wild card from one rack slot, together with the letter it stands for, without
 * ending the turn. RackIndex and Letter are saved under Data, and the JSON constructor reads them
 * back.
 */
using System.Collections;
using SimpleJSON;
using System.Collections.Generic;

public class WildCardMove : Move
{
    private int rackIndex;
    private string letter;

    public WildCardMove(int _powerNumber, int _rackIndex, Player _player, string _letter) : base(_powerNumber, _player)
    {
        rackIndex = _rackIndex;
        IsEndTurnMove = false;
        letter = _letter;
    }

    public WildCardMove(JSONObject obj, Game _game) : base(obj, _game)
    {
        IsEndTurnMove = false;
        JSONObject dataObj = obj["Data"].AsObject;
        rackIndex = dataObj["RackIndex"];
        // When Letter was not written, the letter becomes a single space instead of being left
        // unset, so Letter still returns a string.
        if(dataObj["Letter"]!=null)
        {
        letter = dataObj["Letter"];
        }
        else
        {
            letter = " ";   
        }
        
    }

    public override IEnumerator Apply(Game game)
    {
        yield return BoardMechanic.Instance.StartCoroutine(game.ApplyMove(this));
    }

    public int RackIndex { get { return rackIndex; } }
    public string Letter { get { return letter; } }

    public static string TypeCode { get { return "WC"; } }

    public override string GetTypeCode()
    {
        return TypeCode;
    }

    public static Move Make(JSONObject obj, Game _game)
    {
        return new WildCardMove(obj, _game);
    }

    public override JSONObject AsJSONObject
    {
        get
        {
            JSONObject obj = getBaseJson();
            JSONObject dataObject = new JSONObject();
            dataObject["RackIndex"] = rackIndex;
            dataObject["Letter"] = letter;

            obj["Data"] = dataObject;
            return obj;
        }
    }
}
