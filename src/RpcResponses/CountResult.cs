/*
 * Carries a single numeric count as a serializable result.
 */
namespace Mddso.Common.RpcResponses;

[Serializable]
public sealed class CountResult
{
    public long Count { get; set; }
}
