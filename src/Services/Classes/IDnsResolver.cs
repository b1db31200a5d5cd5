namespace Mddso.Common.Services.Classes;

/// <summary>
/// The address at which other hosts reach this one.
/// </summary>
public interface IDnsResolver
{
    string ServiceAddress { get; }
}
