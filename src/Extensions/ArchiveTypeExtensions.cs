using Mddso.Common.Services.Interfaces;

namespace Mddso.Common.Extensions;

public static class ArchiveTypeExtensions
{
    /// <summary>
    /// The extension, with its dot, of an archive of this type staged on disk: the type's name in
    /// lower case (".zip").
    /// </summary>
    public static string GetExtension(this ArchiveType archiveType) => "." + archiveType.ToString().ToLowerInvariant();
}
