/*
 * Holds one chat entry: id, room, text, sender id and name, and a timestamp in milliseconds. It
 * can be built from a nested dictionary, from a JSON object with the id and room passed
 * separately, or from loose values. The setters are private, so an entry never changes after
 * construction.
 */
using System.Collections.Generic;
using SimpleJSON;

// This class hold data for a single BLChat entry
public class BLChatMessage
{ // Server storage
	public BLChatMessage(Dictionary<string, object> dict)
	{
		Id = (string)dict["MessageId"];
		roomId = (string)dict["RoomId"];

		// Text, sender and timestamp sit in a nested "Message" dictionary. A missing key throws
		// KeyNotFoundException, and a value of another type throws InvalidCastException.
		Dictionary<string, object> _message = (Dictionary<string, object>)dict["Message"];

		message = (string)_message["Message"];
		senderId = (string)_message["SenderId"];
		senderName = (string)_message["SenderName"];
		// Unboxing works only on a boxed long, so a stored int or double throws here.
		timestamp = (long)_message["Timestamp"];
	}

	// Server retrieval
	public BLChatMessage(string id, string _roomId, JSONObject obj)
	{
		Id = id;
		message = obj["Message"];
		senderId = obj["SenderId"];
		senderName = obj["SenderName"];
		// The timestamp is read as a double and truncated toward zero.
		timestamp = (long)obj["Timestamp"].AsDouble;
		roomId = _roomId;
	}
	
	// BLCloud notify
	public BLChatMessage(string Message, string SenderId, string SenderName, string id, string _roomId, long _timestamp)
	{
		Id = id;
		message = Message;
		senderId = SenderId;
		senderName = SenderName;
		timestamp = _timestamp;
		roomId = _roomId;
	}

	public string Id { get; private set; }

	public string message { get; private set; }
	public string senderId { get; private set; }
	public string senderName { get; private set; }
	public string roomId { get; private set; }
	public long timestamp { get; private set; } // in milliseconds

    public override string ToString()
    {
        return senderName + " says \"" + message + "\".";
    }
}
