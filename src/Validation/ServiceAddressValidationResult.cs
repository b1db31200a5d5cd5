/*
 * Carries the outcome of service-address validation; the private constructor limits results to
 * Valid, which has no error, or Invalid, which carries a message.
 */
namespace Mddso.Common.Validation;

public readonly record struct ServiceAddressValidationResult
{
    public bool IsValid { get; }
    public string? Error { get; }

    private ServiceAddressValidationResult(bool isValid, string? error)
    {
        IsValid = isValid;
        Error = error;
    }

    public static ServiceAddressValidationResult Valid() => new(true, null);
    public static ServiceAddressValidationResult Invalid(string error) => new(false, error);
}
