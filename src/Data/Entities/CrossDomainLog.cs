/*
 * Holds one logged step of a cross-domain transfer, identified by transmission and storage, with
 * its status and any exception text.
 */
using Mddso.Common.Data.Repositories.Generics;
using System;
#pragma warning disable IDE0130

namespace Mddso.Common.Data.Entities;

public sealed class CrossDomainLog : BaseObject
{
    /// <summary>
    /// Step, Status and ExceptionMessage have setters, so they can change after the entry is built;
    /// the other fields are init-only.
    /// </summary>
    public CrossDomainLogStep Step { get; set; }

    public CrossDomainLogStatus Status { get; set; }

    public DateTime Timestamp { get; init; } = new();

    public string TransmissionId { get; init; } = string.Empty;

    public string StorageId { get; init; } = string.Empty;

    public string? StorageName { get; init; }

    public string? LowsideRepositoryName { get; init; }

    public string? HighsideRepositoryName { get; init; }

    public string? Reference { get; init; }

    public string? ExceptionMessage { get; set; }

    // we do not search in db for this collection
    public override bool ApplySearch(string search) => true;
}
