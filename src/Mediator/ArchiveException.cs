/*
 * Defines an exception type that only passes its message on to the base Exception.
 */
namespace Mddso.Common.Mediator;

public class ArchiveException(string message) : Exception(message);
