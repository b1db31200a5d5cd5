/*
 * Immutable record pairing a share path with a server; records compare by value.
 */
namespace Mddso.Common.Mediator.DiscoverArchive;

public sealed record GrpcSourceMessage(string SharePath, string Server);
