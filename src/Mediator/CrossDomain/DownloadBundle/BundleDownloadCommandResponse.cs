/*
 * Response for bundle download requests; it adds nothing to the shared HandlerResponse.
 */
namespace Mddso.Common.Mediator.CrossDomain.DownloadBundle;

public sealed class BundleDownloadCommandResponse : jalridex.mdcs.common.HandlerResponse
{
}
