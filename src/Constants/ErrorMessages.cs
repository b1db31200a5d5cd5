/*
 * Fixed message texts for failures around credentials and account ids, repository and reference
 * searches, storage create, update and edit, sort options, scans and connections; each states the
 * problem and most also say what to check or try next.
 */
namespace Mddso.Common.Constants;

/// <summary>
/// User facing error messages
/// </summary>
public static class ErrorMessages
{
    /// <summary>
    /// This is a log template rather than a message: it holds only the ErrorMessage placeholder in
    /// braces, so text logged through it is passed as the value for that name rather than as the
    /// template itself.
    /// </summary>
    public const string ErrorMessageLogFormat = "{ErrorMessage}";

    public const string NoCredentialsError =
        "Cannot create a service connection without valid credentials. Please provide authentication information.";

    public const string NoAccountIdError =
        "Cannot create a connection without a valid account ID. Please ensure your credentials include an account ID.";

    public const string UnableToDeserializeError =
        "Failed to parse the provided credentials. Please verify the credentials format is correct.";

    public const string NoRepositoriesError =
        "No repositories found in the connected account. Please verify the account has accessible repositories.";

    public const string NoRepositoriesMatchSearchError =
        "No repositories match your search criteria. Please try different search terms.";

    public const string NoReferencesMatchSearchError =
        "No references match your search criteria. Please try different search terms.";

    public const string FailedToGetRepositoriesError =
        "Failed to retrieve repositories. Please check your connection and try again.";

    public const string StorageNotFoundError = "Storage not found. The specified storage does not exist or has been deleted.";

    public const string ConnectionError = "Connection failed. Please verify your network connectivity and credentials.";

    /// <summary>
    /// Add and update have separate duplicate messages: on add, the new settings clash with an
    /// existing storage; on update, they clash with a different storage from the one being changed.
    /// </summary>
    public const string UnableToAddDuplicateError =
        "Cannot add storage. A storage configuration with these settings already exists.";

    public const string UnableToUpdateDuplicateError =
        "Cannot update storage. Another storage with the same configuration already exists.";

    public const string InvalidSortOrderError = "Invalid sort order. Please use a valid sorting option.";

    public const string InvalidOrderByError = "Invalid order by field. Please specify a valid field to sort by.";

    public const string InvalidRepositoryError =
        "Invalid repository. The specified repository could not be found or accessed.";

    public const string InvalidCredentials = "Authentication failed. Please verify your credentials are correct.";

    /// <summary>
    /// Here and in UnableToUpdateStorage, the storage information was missing altogether, whereas
    /// UnableToCreateStorageInvalidCredentials covers credentials that were supplied but rejected
    /// as invalid or expired.
    /// </summary>
    public const string UnableToCreateStorage = "Cannot create storage. Storage information cannot be empty.";

    public const string UnableToUpdateStorage = "Cannot update storage. Updated storage information cannot be empty.";

    public const string UnableToEditStorage = "Unable to edit storage at this time. Please try again later.";

    public const string UnableToCreateStorageInvalidCredentials =
        "Cannot create storage. The provided credentials are invalid or expired.";

    public const string ScanNotFoundError = "Scan not found. The specified scan ID does not exist or has been deleted.";

    public const string InvalidConnection = "Invalid connection configuration. Please verify your connection settings.";
}
