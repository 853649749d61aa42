/// <summary>
/// The kinds of notification message: Campaign, ChatMessage, EndTurn, SecondChamp.
/// </summary>
public enum NotificationMessageType
{
    Campaign,
    ChatMessage,
    EndTurn,
    SecondChamp,
}
