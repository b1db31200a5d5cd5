// Stand-in for the maker's eventbus.common package: a bus message that also carries the user it was sent for.
namespace jalridex.mdss.eventbus.common;

public class EventBusInternalLogMessage : EventBusInternalMessage
{
    public UserInfo UserInfo { get; set; } = new();
}

public class UserInfo
{
    public string UserId { get; set; } = string.Empty;
    public string UserName { get; set; } = string.Empty;
}
