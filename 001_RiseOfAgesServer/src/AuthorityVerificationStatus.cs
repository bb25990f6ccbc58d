/*
 * Defines three verification outcomes; Verified is zero, so an unset value reads as Verified.
 */
namespace RiseOfAges.Server
{
    public enum AuthorityVerificationStatus
    {
        Verified = 0,
        Desync = 1,
        MalformedLog = 2
    }
}
