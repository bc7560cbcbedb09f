// Stand-in for the SailPlay client library (Awesome.Iiko.SailPlayClients): response statuses and guest gender.
namespace Awesome.Iiko.SailPlayClients.Enums
{
    /// <summary>Service-level result of a SailPlay call.</summary>
    public enum ResponceStatus
    {
        Ok = 0,
        Success = 0,
        ok = 0,
        Error = 1
    }

    /// <summary>Gender of a guest.</summary>
    public enum Gender
    {
        None,
        Male,
        Female
    }
}
