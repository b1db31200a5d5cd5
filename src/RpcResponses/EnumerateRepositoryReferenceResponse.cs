using jalridex.mdss.eventbus.common;

namespace Mddso.Common.RpcResponses;

/// <summary>
/// Response for reference enumeration.
/// Each storage service enumerates its own references and returns them via this response.
/// </summary>
[Serializable]
public sealed class EnumerateRepositoryReferenceResponse : RpcResponse
{
    /// <summary>The discovered references</summary>
    public IEnumerable<string>? References { get; init; }

    /// <summary>The total number of references</summary>
    public uint TotalReferences { get; init; }

    /// <summary>The default reference when caller does not specify one</summary>
    public string? DefaultReference { get; init; }
}
