/*
 * Groups the identifiers of a transmission into an immutable record that is compared by value.
 */
namespace Mddso.Common.Services.Classes
{
    public record CrossDomainLogContext
    {
        /// <summary>
        /// Must be set when the record is created; every other property may stay null.
        /// </summary>
        public required string TransmissionId { get; init; }
        public string? StorageId { get; init; }
        public string? StorageName { get; init; }
        public string? RepositoryName { get; init; }
        public string? Reference { get; init; }
    }
}
