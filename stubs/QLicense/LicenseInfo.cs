// Stand-in for the QLicense licence library (see Validate.cs): the result of a licence check.
namespace QLicense;

public class LicenseInfo
{
    public LicenseInfo(LicenseStatus status, LicenseEntity? entity)
    {
        Status = status;
        Entity = entity;
    }

    public LicenseStatus Status { get; }

    /// <summary>The licence's content; null unless the licence is verified.</summary>
    public LicenseEntity? Entity { get; }
}

public class LicenseEntity
{
    public DateTime StopDate { get; init; }

    public LicenseTypes LicenseType { get; init; }
}

public enum LicenseStatus
{
    EmptyFiles,
    Invalid,
    Verified
}

public enum LicenseTypes
{
    None
}
