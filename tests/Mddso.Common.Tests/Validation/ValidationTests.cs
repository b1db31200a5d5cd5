/*
 * Calls two validators directly: one checks a service address against the expected gRPC port, the
 * other checks a label value against its key's type. The rejected addresses each break one rule,
 * and only a fragment of the error text is matched, so the wording around that fragment can
 * change.
 */
using Mddso.Common.Data.Entities;
using Mddso.Common.Validation;
using Mddso.Common.Validators;

namespace Mddso.Common.Tests.Validation;

public class ValidationTests
{
    [Fact]
    public void ServiceAddress_plain_ipv4_on_the_grpc_port_is_valid()
    {
        // An IPv4 literal on the expected port, with no userinfo and no path, is the one address
        // here expected to pass.
        var result = ServiceAddressValidator.Validate("http://192.0.2.10:5051", 5051);

        Assert.True(result.IsValid);
        Assert.Null(result.Error);
    }

    /// <summary>
    /// Each address breaks a single rule, and the assertion looks only for that rule's fragment
    /// within the error.
    /// </summary>
    [Theory]
    [InlineData("not a uri", "absolute URI")]
    [InlineData("http://192.0.2.10:6000", "does not match expected gRPC port 5051")]
    [InlineData("http://user@192.0.2.10:5051", "userinfo")]
    [InlineData("http://192.0.2.10:5051/path", "non-root path")]
    [InlineData("http://mddsc.local:5051", "IPv4 literal")]
    [InlineData("http://127.0.0.1:5051", "loopback")]
    [InlineData("http://169.254.1.1:5051", "link-local")]
    [InlineData("http://224.0.0.1:5051", "multicast")]
    public void ServiceAddress_is_rejected_with_the_first_failing_reason(string address, string reason)
    {
        var result = ServiceAddressValidator.Validate(address, 5051);

        Assert.False(result.IsValid);
        Assert.Contains(reason, result.Error);
    }

    [Theory]
    [InlineData("Date", "2024-05-01", true)]
    [InlineData("Date", "yesterday", false)]
    [InlineData("Dropdown", "GREEN", true)]
    [InlineData("Dropdown", "blue", false)]
    [InlineData("Text", "anything", true)]
    public void Label_value_is_checked_against_its_key_type(string valueType, string value, bool expected)
    {
        // The options are lower-case, yet the Dropdown value GREEN passes, so matching ignores
        // case; blue fails because it is not an option. Text accepts any value.
        var key = new GlobalLabelKey { Id = "k", Name = "colour", ValueType = valueType, Options = ["red", "green"] };

        var (isValid, error) = LabelValueValidator.ValidateValueByType(value, key);

        Assert.Equal(expected, isValid);
        // A failed check must carry an error, and a passing one must carry none.
        Assert.Equal(expected, error is null);
    }
}
