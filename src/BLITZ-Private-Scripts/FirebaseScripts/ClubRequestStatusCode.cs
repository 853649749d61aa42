// Parsed by name from the game server's answers and error messages
public enum ClubRequestStatusCode
{
    UnknownCode,
    JoinedClubSuccess,
    JoinRequestSentSuccess, // RequestJoinClub's answer for an invite-only club (GuestClubPage: "Request Sent!")
    NoClubWithThatIdFailure,
}
