/*
 * Holds a server identifier and database prefix as a serializable data record.
 */
using UnityEngine;

[System.Serializable]
public class ServerInformation
{
    public string serverId;
    public string databasePrefix;
}
