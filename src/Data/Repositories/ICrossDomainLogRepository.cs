/*
 * Declares a cross-domain log lookup and step updates keyed by transmission id, on top of the
 * generic object repository.
 */
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories.Generics;

namespace Mddso.Common.Data.Repositories
{
    public interface ICrossDomainLogRepository : IObjectRepository<CrossDomainLog>
    {
        Task<CrossDomainLog> GetByTransmissionId(string transmissionId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Step and status are written together; a step without a failure can pass a null
        /// exceptionMessage.
        /// </summary>
        Task<bool> UpdateStep(
            string transmissionId,
            CrossDomainLogStep step,
            CrossDomainLogStatus status,
            string? exceptionMessage,
            CancellationToken cancellationToken = default
        );
    }
}
