/*
 * Turns stored scan data into immutable ScanComposite records, from either a ScanDto entity or a
 * SQL projection row. The DTO path needs JSON additional properties and parses them. It also fills
 * in fixed real-time settings. The projection path copies real-time settings and already-typed
 * properties straight across. Both paths replace a null ExecutionId or Errors with an empty value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Projections;

using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using Microsoft.EntityFrameworkCore;

namespace Mddso.Common.Data.Composites;

public sealed class ScanCompositeBase
{

    /// <summary>
    /// Positional record that carries a scan's state, timing, ownership, real-time settings and
    /// extended properties as one value.
    /// </summary>
    public record ScanComposite(string Id,
        string Name,
        DiscoveryState DiscoveryState,
        ScanningState ScanningState,
        ScanType ScanType,
        DateTime StartTime,
        DateTime StopTime,
        string ExecutionId,
        List<string> Errors,
        MessagePriority Priority,
        bool RealTimeIsEnabled,
        DateTime RealTimeStartDate,
        RealTimeHandlingType RealTimeHandlingType,
        string StorageId,
        string ScanScheduleId,
        string UserId,
        string WorkflowId,
        string TenantId,
        string ScanPartition,
        AdditionalProperties ScanExtProps
    );
    /// <summary>
    /// Adds Statistics and optional direct-file details to ScanComposite. Its own parameter list
    /// puts ScanExtProps before ScanPartition, the reverse of the base, so positional callers must
    /// follow this order; the base call maps them back by name.
    /// </summary>
    public sealed record ScanCompositeWithStatistics(string Id,
        string Name,
        DiscoveryState DiscoveryState,
        ScanningState ScanningState,
        ScanType ScanType,
        DateTime StartTime,
        DateTime StopTime,
        string ExecutionId,
        List<string> Errors,
        MessagePriority Priority,
        bool RealTimeIsEnabled,
        DateTime RealTimeStartDate,
        RealTimeHandlingType RealTimeHandlingType,
        string StorageId,
        string ScanScheduleId,
        string UserId,
        string WorkflowId,
        string TenantId,
        AdditionalProperties ScanExtProps,
        string ScanPartition,
        ScanStatistics Statistics,
        int? DirectFileCount = null,
        string? DirectFileSingleName = null) : ScanComposite(Id,
        Name,
        DiscoveryState,
        ScanningState,
        ScanType,
        StartTime,
        StopTime,
        ExecutionId,
        Errors,
        Priority,
        RealTimeIsEnabled,
        RealTimeStartDate,
        RealTimeHandlingType,
        StorageId,
        ScanScheduleId,
        UserId,
        WorkflowId,
        TenantId,
        ScanPartition,
        ScanExtProps);

    public static ScanComposite ConvertScanDtoToScanComposite(ScanDto dto)
    {
        // Guard for the JSON parse below; a DTO without additional properties throws instead of
        // producing a composite with no extended properties.
        if (dto.AdditionalProperties == null)
        {
            throw new InvalidOperationException("ScanDto is missing additional properties, can't convert to scan!");
        }

        // Real-time values are not read from the DTO: real time is always enabled, starts at the
        // conversion's UTC time, and uses RhtFromAnyStep. If Errors is already a List<string>, the
        // same instance is reused, so later changes show through both objects. Any other sequence
        // is copied, and null becomes an empty list.
        return new ScanComposite(dto.Id,
               dto.Name,
               dto.DiscoveryState,
               dto.ScanningState,
               dto.ScanType,
               dto.StartTime,
               dto.StopTime,
               dto.ExecutionId ?? "",
               dto.Errors as List<string> ?? (dto.Errors?.ToList() ?? []),
               dto.Priority,
               true,
               DateTime.UtcNow,
               RealTimeHandlingType.RhtFromAnyStep,
               dto.StorageId,
               dto.ScanScheduleId,
               dto.UserId,
               dto.WorkflowId,
               dto.TenantId,
               dto.ScanPartition,
               JsonParser<AdditionalProperties>.Deserialize(dto.AdditionalProperties)
        );
    }

    public static ScanComposite ConvertScanProjectionToScanComposite(ScanCompositeProjectionSql scanProjection)
    {
        // Unlike the DTO path, this keeps the stored real-time settings and passes
        // AdditionalProperties through without a null check. A null ExecutionId, Errors or
        // StorageId becomes empty.
        return new ScanComposite(scanProjection.Id,
               scanProjection.Name,
               scanProjection.DiscoveryState,
               scanProjection.ScanningState,
               scanProjection.ScanType,
               scanProjection.StartTime,
               scanProjection.StopTime,
               scanProjection.ExecutionId ?? "",
               scanProjection.Errors ?? [],
               scanProjection.Priority,
               scanProjection.RealTimeIsEnabled,
               scanProjection.RealTimeStartDate,
               scanProjection.RealTimeHandlingType,
               scanProjection.StorageId ?? "",
               scanProjection.ScanScheduleId,
               scanProjection.UserId,
               scanProjection.WorkflowId,
               scanProjection.TenantId,
               scanProjection.ScanPartition,
               scanProjection.AdditionalProperties
        );
    }
}
