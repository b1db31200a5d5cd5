/*
 * Carries a CrossDomainBundleContext as a MediatR request whose handler answers with a
 * BundleDownloadCommandResponse.
 */
using MediatR;
using Mddso.Common.Models;
using Mddso.Common.Services.Classes;

namespace Mddso.Common.Mediator.CrossDomain.DownloadBundle;

public sealed class BundleDownloadCommandRequest : IRequest<BundleDownloadCommandResponse>
{
    public required CrossDomainBundleContext Context { get; init; }
}
