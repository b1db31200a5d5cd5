/*
 * Reads the SMTP settings, which may be absent, and replaces them with a new Smtp object.
 */
using Mddso.Common.Data.Entities;

namespace Mddso.Common.Data.Repositories;

public interface ISmtpRepository
{
    Task<Smtp?> GetSmtp(CancellationToken cancellationToken = default);
    Task<bool> UpdateSmtp(Smtp newSmtp, CancellationToken cancellationToken = default);
}   
