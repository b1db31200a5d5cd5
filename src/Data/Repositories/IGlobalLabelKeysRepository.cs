/*
 * Declares asynchronous create, read, update and delete calls for global label keys, found by id
 * or by name, plus three checks that take a key id: whether it is in use, whether it can be
 * deleted, and a delete of an orphaned key. Every method takes a cancellation token that defaults
 * to none.
 */
using Mddso.Common.Data.Entities;

namespace Mddso.Common.Data.Repositories;

public interface IGlobalLabelKeysRepository
{
    Task<List<GlobalLabelKey>> GetAllGlobalLabelKeys(CancellationToken cancellationToken = default);
    /// <summary>
    /// Unlike most lookups in these repositories, the lookups by id and by name declare a
    /// non-nullable result.
    /// </summary>
    Task<GlobalLabelKey> GetGlobalLabelKeyById(string id, CancellationToken cancellationToken = default);
    Task<GlobalLabelKey> GetGlobalLabelKeyByName(string name, CancellationToken cancellationToken = default);
    Task CreateGlobalLabelKey(GlobalLabelKey globalKey, CancellationToken cancellationToken = default);
    Task UpdateGlobalLabelKey(GlobalLabelKey globalKey, CancellationToken cancellationToken = default);
    Task DeleteGlobalLabelKey(string id, CancellationToken cancellationToken = default);
    Task<bool> IsGlobalLabelKeyInUse(string globalKeyId, CancellationToken cancellationToken = default);
    Task<bool> CanDeleteGlobalLabelKey(string globalKeyId, CancellationToken cancellationToken = default);
    Task CheckAndDeleteOrphanedGlobalKey(string globalKeyId, CancellationToken cancellationToken = default);
}
