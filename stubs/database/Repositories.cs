// Stand-in for the maker's database.common package: the repository contracts over the scan engine's tables (implemented in src).
using System.Linq.Expressions;
using jalridex.mdss.core.infrastructure;
using Microsoft.EntityFrameworkCore.Query;

namespace jalridex.mdss.database.common;

public interface IArchiveCoreScanResultRepository
{
    Task<ArchiveScanResult?> GetById(string id, CancellationToken cancellationToken = default);
    Task<IEnumerable<ArchiveScanResult>> GetByScanResultIdAndParentId(string scanResultId, string parentId, int start, int count, CancellationToken cancellationToken = default);
    Task<bool> Add(ArchiveScanResult archiveScanResult, CancellationToken cancellationToken = default);
    Task<bool> AddRange(IEnumerable<ArchiveScanResult> archiveScanResults, CancellationToken cancellationToken = default);
    Task<bool> Update(string id, Expression<Func<SetPropertyCalls<ArchiveScanResult>, SetPropertyCalls<ArchiveScanResult>>> updateDefinition, CancellationToken cancellationToken = default);
    Task<bool> DeleteById(string id, CancellationToken cancellationToken = default);
}

public interface ICoreScanResultRepository
{
    Task<bool> Add(CoreScanResult coreScanResult, CancellationToken cancellationToken = default);
    Task<CoreScanResult?> GetLastByObjectIdentityId(string objectIdentityId, CancellationToken cancellationToken = default);
    Task<bool> Update(string id, Expression<Func<SetPropertyCalls<CoreScanResult>, SetPropertyCalls<CoreScanResult>>> updateDefinition, CancellationToken cancellationToken = default);
    Task<bool> DeleteById(string scanResultId, CancellationToken cancellationToken = default);
    Task<CoreScanResultHeader?> GetLastHeaderByObjectIdentityId(string objectIdentityId, CancellationToken cancellationToken = default);
    Task<CoreScanResult?> GetById(string id, CancellationToken cancellationToken = default);
}

public interface IEventsRepository
{
    Task<IEnumerable<MdssEvent>> GetAll(CancellationToken cancellationToken = default);
    Task<IEnumerable<MdssEvent>> GetByEventName(string eventName, CancellationToken cancellationToken = default);
    Task<bool> Add(MdssEvent mdssEvent, CancellationToken cancellationToken = default);
    Task<bool> AddRange(IEnumerable<MdssEvent> mdssEvents, CancellationToken cancellationToken = default);
    Task<MdssEvent?> GetById(string id, CancellationToken cancellationToken = default);
    Task<bool> Delete(string id, CancellationToken cancellationToken = default);
}

public interface IFileRepository
{
    Task<IEnumerable<File>> GetAllPagedFilteredAndSorted(FileEnumerationFilter fileEnumerationFilter, bool useIlikeFilter = false, CancellationToken cancellationToken = default);
    IAsyncEnumerable<IEnumerable<File>> GetPaginatedFilesIteration(FileEnumerationFilter fileEnumerationFilter, bool includeFileVersions = false, CancellationToken cancellationToken = default);
    Task<File?> GetById(string id, CancellationToken cancellationToken = default);
    Task<File?> GetByIdWithFileVersions(string id, CancellationToken cancellationToken = default);
    Task<IEnumerable<File>> GetAllbyObjectIdentityId(string objectIdentityId, CancellationToken cancellationToken = default);
    Task<File?> GetByPathAndHash(string filePath, string hash, CancellationToken cancellationToken = default);
    Task<File?> GetByScanIdAndPathAndHash(string scanId, string filePath, string hash, CancellationToken cancellationToken = default);
    Task AddFile(File file, CancellationToken cancellationToken = default);
    Task<bool> Update(string objectId, Expression<Func<SetPropertyCalls<File>, SetPropertyCalls<File>>> updateDefinition, CancellationToken cancellationToken = default);
    Task<bool> AnyFilesByObjectIdentityId(string objectIdentityId, CancellationToken cancellationToken = default);
    Task<File?> GetFileByScanIdAndObjectIdentityId(string scanId, string objectIdentityId, CancellationToken cancellationToken = default);
    Task<File?> GetLastFileByObjectIdentityIdAndScanId(string objectIdentityId, string scanId, CancellationToken cancellationToken = default);
    Task<bool> AnyPendingFiles(string scanId, CancellationToken cancellationToken = default);
    Task<long> GetTotalFilesCount(CustomFileFilter customFileFilter, bool useIlikeFilter, CancellationToken cancellationToken = default);
    Task<long> GetTotalFilesCountByScanId(string scanId, CancellationToken cancellationToken = default);
    IAsyncEnumerable<IEnumerable<File>> GetFailedFilesPaginatedForReprocess(string scanId, int pageSize = 1000, CancellationToken cancellationToken = default);
    Task<RemediationsStatisticsProjection> ComputeRemediationsStatisticsProjection(string scanId, string snapshotId, long snapshotStartTimestamp, long snapshotStopTimestamp, CancellationToken cancellationToken);
    Task<long> GetRemediatedFiles(string scanId, CancellationToken cancellationToken);
    Task<DailyScanStatsProjection> GetDailyScanStatsProjection(string scanId, DateTime minDate, CancellationToken cancellationToken = default);
    Task<bool> DeletePaginated(Expression<Func<File, bool>> filterDefinition, string scanId, int pageSize = 1000, CancellationToken cancellationToken = default);
    Task<int> DropEmptyOldPartitions(DateTime olderThanDate, CancellationToken cancellationToken = default);
    Task<bool> UpdateProgressUploadIfLessThan100(string fileId, short progressValue, CancellationToken cancellationToken = default);
}

public interface IObjectIdentityRepository
{
    Task<bool> Add(ObjectIdentity objectIdentity, CancellationToken cancellationToken = default);
    Task<ObjectIdentity?> GetByObjectIdentityHash(string objectIdentityHash, ProcessingType processingType, CancellationToken cancellationToken = default);
    Task<ObjectIdentity?> GetByObjectIdentityHash(string objectIdentityHash, CancellationToken cancellationToken = default);
    Task<ObjectIdentity?> GetById(string identityId, CancellationToken cancellationToken = default);
    Task<bool> Update(string identityId, Expression<Func<SetPropertyCalls<ObjectIdentity>, SetPropertyCalls<ObjectIdentity>>> updateDefinition, CancellationToken cancellationToken = default);
    Task<bool> DeleteByIds(IEnumerable<string> objectIdentityIds, CancellationToken cancellationToken = default);
    IAsyncEnumerable<IEnumerable<ObjectIdentity>> GetAllPaginated(int pageSize = 1000, CancellationToken cancellationToken = default);
    Task<bool> DeletePaginated(Expression<Func<ObjectIdentity, bool>> filterDefinition, string scanId, int pageSize = 1000, CancellationToken cancellationToken = default);
    Task<int> DeleteOrphanedObjectIdentities(CancellationToken cancellationToken = default);
}

public interface IOcmInformationRepository
{
    Task<OcmInformation?> GetFirst(CancellationToken cancellationToken = default);
    Task<bool> Update(OcmInformation ocmInformation, CancellationToken cancellationToken = default);
}

public interface IOnboardingRepository
{
    Task<Onboarding?> GetFirst(CancellationToken cancellationToken = default);
    Task<bool> Update(Onboarding updatedOnboarding, CancellationToken cancellationToken = default);
    Task<bool> Add(Onboarding onboarding, CancellationToken cancellationToken = default);
}

public interface IRetentionConfigRepository
{
    Task<RetentionConfig?> GetFirst(CancellationToken cancellationToken = default);
    Task<bool> Update(RetentionConfig updatedRetentionConfig, CancellationToken cancellationToken = default);
    Task<bool> Add(RetentionConfig retentionConfig, CancellationToken cancellationToken = default);
}

public interface ISettingsRepository
{
    Task<PostgreSqlVersion?> GetDatabaseVersion(CancellationToken cancellationToken = default);
    Task<Settings?> GetDeploymentType(CancellationToken cancellationToken = default);
    Task<Settings?> GetEncryptionKey(CancellationToken cancellationToken = default);
    Task<bool> HasAnyEncryptionKey(CancellationToken cancellationToken = default);
    Task<bool> HasNullTenantEncryptionKey(CancellationToken cancellationToken = default);
    Task<bool> AddEncryptionKey(string value, CancellationToken cancellationToken = default);
    Task<bool> UpdateEncryptionKey(string value, CancellationToken cancellationToken = default);
    Task<bool> UpdateEncryptionKeyTenantId(string oldTenantId, string newTenantId, CancellationToken cancellationToken = default);
    Task<bool> DeleteEncryptionKeyByTenantId(string tenantId, CancellationToken cancellationToken = default);
    Task<bool> AddSingleUserSession(bool value, CancellationToken cancellationToken = default);
    Task<bool> UpdateSingleUserSession(bool value, CancellationToken cancellationToken = default);
    Task<bool> AddNullEncryptionKey(string value, CancellationToken cancellationToken = default);
    Task<Settings?> GetSingleUserSessionSettings(CancellationToken cancellationToken = default);
    Task<bool> GetSingleUserSession(CancellationToken cancellationToken = default);
    Task<TelemetryConfig> GetTelemetryConfig(CancellationToken cancellationToken = default);
    Task UpdateTelemetryConfig(TelemetryConfig telemetryConfig, CancellationToken cancellationToken = default);
}

public interface ISsoConfigRepository
{
    Task<SsoConfig?> GetFirst(CancellationToken cancellationToken = default);
    Task<IEnumerable<SsoConfig>> GetAll(CancellationToken cancellationToken = default);
    Task<SsoConfig?> GetByFilter(SingleSignOnProvider? provider, SingleSignOnType? type, CancellationToken cancellationToken = default);
    Task<bool> Update(SsoConfig updatedSsoConfig, CancellationToken cancellationToken = default);
    Task<bool> Add(SsoConfig ssoConfig, CancellationToken cancellationToken = default);
}

public interface ITenantRepository
{
    Task<bool> HasSystemTenant(CancellationToken cancellationToken = default);
    Task<Tenant?> GetSystemTenant(CancellationToken cancellationToken = default);
    Task<Tenant?> GetById(string id, CancellationToken cancellationToken = default);
    Task<Tenant?> GetByName(string customerName, CancellationToken cancellationToken = default);
    Task<IEnumerable<Tenant>> GetAll(CancellationToken cancellationToken = default);
    Task<bool> Update(Tenant updatedTenant, CancellationToken cancellationToken = default);
    Task<bool> Add(Tenant tenant, CancellationToken cancellationToken = default);
    Task<bool> Delete(string id, CancellationToken cancellationToken = default);
}
