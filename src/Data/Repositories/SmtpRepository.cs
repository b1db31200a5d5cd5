/*
 * Reads and replaces the SMTP configuration, creating and saving a disabled default the first time
 * it is read. Each method opens a short-lived context and works on whichever row the query returns
 * first.
 */
using Microsoft.EntityFrameworkCore;
using Mddso.Common.Data.Contexts;
using Mddso.Common.Data.Entities;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using DbContext = Mddso.Common.Data.Contexts.DbContext;

namespace Mddso.Common.Data.Repositories;

public class SmtpRepository : ISmtpRepository
{
    private readonly IDbContextFactory<DbContext> _contextFactory;
    private readonly ITenantProvider _tenantProvider;

    public SmtpRepository(
        IDbContextFactory<DbContext> contextFactory,
        ITenantProvider tenantProvider)
    {
        _contextFactory = contextFactory;
        _tenantProvider = tenantProvider;
    }

    public async Task<Smtp> GetSmtp(CancellationToken cancellationToken = default)
    {
        // Stops before any database work if cancellation was already requested.
        cancellationToken.ThrowIfCancellationRequested();

        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        var smtp = await context.Smtp.AsNoTracking().FirstOrDefaultAsync(cancellationToken);
        if (smtp == null)
        {
            // A missing row is saved right away, so later reads and UpdateSmtp find this default
            // and its generated id.
            smtp = CreateDefaultSmtp();
            context.Smtp.Add(smtp);
            await context.SaveChangesAsync(cancellationToken);
        }

        return smtp;
    }

    public async Task<bool> UpdateSmtp(Smtp newSmtp, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        // Only the key is loaded, so no entity is tracked and newSmtp can be attached under that
        // key without a tracking conflict.
        var existingId = await context.Smtp.Select(s => s.Id).FirstOrDefaultAsync(cancellationToken);
        if (existingId == null)
        {
            context.Smtp.Add(newSmtp);
        }
        else
        {
            // Copying the stored id onto the caller's object makes Update overwrite every column
            // of the existing row with newSmtp's values. The caller's object keeps the changed Id
            // afterwards.
            context.Entry(newSmtp).Property(s => s.Id).CurrentValue = existingId;
            context.Smtp.Update(newSmtp);
        }

        var updatedCount = await context.SaveChangesAsync(cancellationToken);
        return updatedCount > 0;
    }

    private static Smtp CreateDefaultSmtp()
    {
        return new Smtp
        {
            Id = Guid.NewGuid().ToString("N"),
            Host = string.Empty,
            BaseUrl = string.Empty,
            Port = 0,
            SenderAddress = string.Empty,
            SenderName = string.Empty,
            SecureSocketOption = SecureSocketOption.StarttlsWhenAvailable,
            IgnoreCertWarnings = false,
            IsEnabled = false
        };
    }

}
