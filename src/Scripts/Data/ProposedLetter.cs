/*
 * A letter proposed for a board square, with row, column and rack slot, convertible to and from
 * JSON under the keys "r", "c" and "l".
 */
using SimpleJSON;

public struct ProposedLetter
{
	public int r;
	public int c;
	public string letter;
	public int rackIndex;

	
	public ProposedLetter (int r_in, int c_in, string letter_in, int _rackIndex) {
		r = r_in;
		c = c_in;
		letter = letter_in;
		rackIndex = _rackIndex;
	}

	public ProposedLetter(JSONObject obj) {
		r = (int) obj ["r"];
		c = (int) obj ["c"];
		letter = (string)obj ["l"];
		rackIndex = -1;//We don't really care about this
	}
    
    /// <summary>
    /// rackIndex is not written, so a letter read back gets -1.
    /// </summary>
    public JSONObject JSONObject {
		get {
			JSONObject ret = new JSONObject ();
			ret ["r"] = r;
			ret ["c"] = c;
			ret ["l"] = letter;
			return ret;
		}
	}
}
