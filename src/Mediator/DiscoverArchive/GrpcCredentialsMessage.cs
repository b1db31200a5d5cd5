/*
 * Immutable record of four strings; the port is kept as text, not a number.
 */
namespace Mddso.Common.Mediator.DiscoverArchive;

public sealed record GrpcCredentialsMessage(string User, string Password, string Server, string Port);
