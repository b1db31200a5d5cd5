namespace Mddso.Common.Exceptions;

/// <summary>
/// Metadata that did not read as the message it should carry.
/// </summary>
public class FailedToCreateMessagesException : Exception;
