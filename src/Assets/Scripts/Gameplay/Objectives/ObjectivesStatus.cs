public enum ObjectivesStatus
{
    Locked = 0, // saved as an int: a user with no saved status is Locked
    Unviewed = 1,
    Unlocked = 2
}
