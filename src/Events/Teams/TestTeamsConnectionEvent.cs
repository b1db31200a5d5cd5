/*
 * Request to test a Teams connection, carrying the name, API key, webhook URL, product address and
 * test type.
 */
using jalridex.mdss.eventbus.common;
namespace Mddso.Common.Events.Teams;

public class TestTeamsConnectionEvent : EventBusInternalMessage
{
    public required string TeamsId { get; init; }
    public required string Name { get; init; }
    /// <summary>
    /// Null unless set; the explicit initializer matches the default.
    /// </summary>
    public string? OldName { get; init; } = null;
    public required string ApiKey { get; init; }
    public required string WebhookUrl { get; init; }
    public required string ProductAddress { get; init; }
    public required TeamsConnectionTestTypes TestType { get; init; }
}
