/*
 * Exception raised when extracting or hashing a file fails, with the usual three constructors.
 */
namespace Mddso.Common.Helpers;

public class FileProcessingException : Exception
{
    public FileProcessingException()
    {
    }

    public FileProcessingException(string message) : base(message)
    {
    }

    public FileProcessingException(string message, Exception inner) : base(message, inner)
    {
    }
}
