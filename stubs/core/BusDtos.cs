// Stand-in for the maker's core.infrastructure package: the DTOs that bus events and replies carry (only the members src reads).
namespace jalridex.mdss.core.infrastructure;

public sealed class AccountDto
{
    // Encrypted as the account service stores it; AccountDtoCachedProvider decrypts it.
    public string Credentials { get; set; } = string.Empty;
}

public sealed class GetAccountByIdRequest
{
    public string AccountId { get; set; } = string.Empty;
}

public sealed class ApiKeyDto;

public sealed class StorageDto;

public sealed class ScanConfigDto;

public sealed class UpdateScanDto;

public sealed class SmtpConfigDto;

public sealed class SmtpConfigCompleteDto;

public sealed class UpdateSmtpConfigDto;

// Shaped like protobuf output: the enum sits in a nested Types class.
public sealed class StorageStatus
{
    public Types.StorageStatusType StatusType { get; set; }

    public static class Types
    {
        public enum StorageStatusType
        {
            Connected
        }
    }
}
