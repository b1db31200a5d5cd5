/*
 * Reply carrying the download information generated for an object, or null.
 */
using jalridex.mdss.eventbus.common;
using jalridex.mdcs.common;

namespace Mddso.Common.RpcResponses;

[Serializable]
public class GenerateObjectDownloadInformationRpcResponse : RpcResponse
{
    public DownloadObjectInformation? DownloadObjectInformation { get; set; }
}
