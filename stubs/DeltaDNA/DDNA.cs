// Stand-in for DeltaDNA's DDNA (analytics), a plain recorder: the SDK's user and session, and the events recorded
// while it is started (RecordedEvents, the stand-in's own member). Nothing is sent anywhere.
using System;
using System.Collections.Generic;

namespace DeltaDNA
{
    public class DDNA
    {
        bool started;
        Logger.Level loggingLevel;

        public string ClientVersion { get; set; }
        public string UserID { get; private set; }
        public string SessionID { get; private set; }
        public List<GameEvent> RecordedEvents { get; } = new List<GameEvent>();

        public void SetLoggingLevel(Logger.Level level)
        {
            loggingLevel = level;
        }

        public void StartSDK(string userID)
        {
            UserID = userID;
            NewSession();
            started = true;
        }

        public void StopSDK()
        {
            started = false;
        }

        public void NewSession()
        {
            SessionID = Guid.NewGuid().ToString();
        }

        public void RecordEvent(GameEvent gameEvent)
        {
            if (started) RecordedEvents.Add(gameEvent);
        }
    }
}
