/*
 * Maps a database File entity, with its scan result, remediation actions, triggered actions and
 * engine list, into a FileDto. The stored core scan result JSON is read once in the REST shape.
 * When that gives nothing usable, the same JSON is read again as a CoreScanResultDto. Local static
 * helpers build the remediation actions, the engine list and the processing details, and they
 * replace missing nullable values with empty strings, empty lists or type defaults.
 */
using Mddso.Common.Models;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using File = jalridex.mdss.database.common.File;

namespace Mddso.Common.Extensions;

public static class FileExtensions
{
    public static FileDto ToFileDto(this File file)
    {
        // The JSON is parsed in the REST shape first. If that returns null, or an object whose
        // DataId is null, the final ScanResult comes from parsing the same JSON as
        // CoreScanResultDto; otherwise it comes from converting the REST object with
        // ToCoreScanResult. When the file has no ScanResult, null is passed as the JSON.
        var coreScanResultRest = JsonParser<CoreScanResultRest>.Deserialize(file.ScanResult?.CoreScanResult, null);
        // Nullable source values get fallbacks here: ExceptionDetails becomes an empty string and
        // a null ObjectRemediationActions becomes an empty list. CoreScanResultDto stays null when
        // the file has no scan result.
        return new FileDto
        {
            Id = file.Id,
            ObjectIdentityId = file.ObjectIdentityId,
            ObjectIdentityHash = file.ObjectIdentityHash,
            ScanId = file.ScanId,
            StorageId = file.StorageId,
            ScanWorkflowSnapshotId = file.ScanWorkflowSnapshotId,
            MetaDefenderCoreUrl = file.MetaDefenderCoreUrl,
            Name = file.Name,
            Path = file.Path,
            Hash = file.Hash,
            ObjectStorageMetadata = file.ObjectStorageMetadata,
            Size = file.Size,
            LastModified = file.LastModified,
            StorageLocation = file.StorageLocation,
            PathForDisplay = file.PathForDisplay,
            Progress = new Progress
            {
                Upload = file.ProgressUpload,
                Scan = file.ProgressScan
            },
            ProcessingState = file.ProcessingState,
            ExceptionDetails = file.ExceptionDetails ?? string.Empty,
            Created = file.Created,
            DiscoveryStarted = file.DiscoveryStarted,
            DiscoveryStartedDaySec = file.DiscoveryStartedDaySec,
            FileProcessingDetails = FileProcessingDetails(file),
            ObjectRemediationActions = file.ObjectRemediationActions
                ?.Select(BuildObjectRemediationAction)
                .ToList() ?? [],
            ObjectTriggeredActions = file.ObjectTriggeredActions
                .Select(a => new jalridex.mdss.core.infrastructure.ObjectTriggeredAction
                {
                    ActionStatus = a.ActionStatus,
                    TriggeredActionType = a.TriggeredActionType
                })
                .ToList(),
            CoreEngines = ParseCoreEngines(file),
            ScanResultId = file.ScanResultId,
            TenantId = file.TenantId,
            LastUpdated = file.LastUpdated,
            CoreScanResultDto = file.ScanResult is not null
                ? new CoreScanResultFileDto
                {
                    Id = file.ScanResult.Id,
                    CoreScanResult = file.ScanResult.CoreScanResult,
                    CoreEnginesHash = file.ScanResult.CoreEnginesHash,
                    ResultI = file.ScanResult.ResultI,
                    ScanAllResultI = file.ScanResult.ScanAllResultI,
                    TotalDetections = file.ScanResult.TotalDetections,
                    Vulnerabilities = file.ScanResult.Vulnerabilities,
                    DlpVerdict = file.ScanResult.DlpVerdict,
                    HasVulnerability = file.ScanResult.HasVulnerability,
                    TenantId = file.ScanResult.TenantId,
                    ObjectIdentityId = file.ScanResult.ObjectIdentityId
                }
                : null,
            ScanResult = (coreScanResultRest switch
            {
                null or { DataId: null } => JsonParser<CoreScanResultDto>.Deserialize(file.ScanResult?.CoreScanResult, null),
                _ => coreScanResultRest.ToCoreScanResult()
            })
        };

        // Copies one remediation action. Null Exceptions become an empty list, and a null
        // LastUpdated becomes default(DateTime), which is DateTime.MinValue.
        static ObjectRemediationActionDto BuildObjectRemediationAction(jalridex.mdss.database.common.ObjectRemediationAction a)
        {
            return new ObjectRemediationActionDto
            {
                ObjectActionState = a.ObjectActionState,
                ObjectActionType = a.ObjectActionType,
                Id = a.Id,
                TenantId = a.TenantId,
                FileId = a.FileId,
                FileScanCompletedTime = a.FileScanCompletedTime,
                Exceptions = a.Exceptions?.ToList() ?? [],
                LastUpdated = a.LastUpdated ?? default(DateTime)
            };
        }

        // Returns null, not an empty list, when the file has no scan result or the scan result has
        // no engine information. So null means no data, while an empty list means engine
        // information that lists no engines.
        static List<jalridex.mdss.core.infrastructure.CoreEngine>? ParseCoreEngines(File file)
        {
            jalridex.mdss.database.common.CoreScanResult? scanResult = file.ScanResult;
            if (scanResult == null)
                return null;
            var coreEnginesInformation = scanResult.CoreEnginesInformation;
            if (coreEnginesInformation == null)
                return null;
            // Each stored engine is copied field by field into the infrastructure CoreEngine type.
            return coreEnginesInformation.Engines
            .Select(e => new jalridex.mdss.core.infrastructure.CoreEngine()
            {
                EngineId = e.EngineId,
                EngineName = e.EngineName,
                EngineVersion = e.EngineVersion,
                DbVersion = e.DbVersion,
                DefinitionTime = e.DefinitionTime
            })
            .ToList();
        }

        // Null streaming times, durations and retry count fall back to their type defaults.
        // ScanCompletedTime and ProcessingFailedTime are copied as they are, nulls included.
        static jalridex.mdss.core.infrastructure.FileProcessingDetails FileProcessingDetails(File file) => new()
        {
            StreamingStartedTime = file.StreamingStartedTime ?? default,
            StreamingCompletedTime = file.StreamingCompletedTime ?? default,
            StreamingTimeSpanMs = file.StreamingTimeSpanMs ?? default,
            ScanCompletedTime = file.ScanCompletedTime,
            ProcessingTimeSpanMs = file.ProcessingTimeSpanMs ?? default,
            ProcessingFailedTime = file.ProcessingFailedTime,
            ProcessingRetryCount = file.ProcessingRetryCount ?? default,
        };
    }
}
