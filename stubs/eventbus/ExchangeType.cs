// Stand-in for the maker's eventbus.common package: the exchange kinds the in-process bus routes by.
namespace jalridex.mdss.eventbus.common;

// Strings, not an enum: some callers pass the literals "direct" and "fanout".
public static class ExchangeType
{
    public const string Direct = "direct";
    public const string Fanout = "fanout";
}
