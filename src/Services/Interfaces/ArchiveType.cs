namespace Mddso.Common.Services.Interfaces;

/// <summary>
/// Archive formats the extractor factory can open.
/// </summary>
public enum ArchiveType
{
    Zip = 0
}
