/*
 * Contract for asynchronously testing a connection described by a request, with cancellation
 * support.
 */
namespace Mddso.Common.Services.Interfaces.ServiceSpecific.Strategies;
public interface ITestConnectionStrategy
{
    public Task<TestConnectionCommandResponse> TestConnection(TestConnectionCommandRequest request, CancellationToken cancellationToken);
}
