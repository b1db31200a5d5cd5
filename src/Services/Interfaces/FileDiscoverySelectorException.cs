/*
 * An exception that carries only a message, or a message together with the exception that caused
 * it.
 */
using System;

namespace Mddso.Common.Services.Interfaces
{
    public class FileDiscoverySelectorException : Exception
    {
        public FileDiscoverySelectorException(string message) : base(message) { }
        public FileDiscoverySelectorException(string message, Exception innerException) : base(message, innerException) { }
    }
}
