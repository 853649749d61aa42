public enum ClubMembershipLevel
{
    Founder,
    Leader,
    Officer,
    Member,
    NotAMember,
}
