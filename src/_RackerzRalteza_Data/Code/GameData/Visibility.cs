public enum Visibility
{
    Both = 0, // saved as an int ("V", config "MovesLogVisibility"): a message with no "V" is seen by both
    PlayerOnly = 1,
    OpponentOnly = 2
}
