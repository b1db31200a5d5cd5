namespace Mddso.Common.Constants;

/// <summary>
/// Type constants used for filtering secure storage credentials.
/// </summary>
public static class ServiceCredentialsFilterValueType
{
    /// <summary>
    /// Filter values are compared as literal strings, including spaces and lower case.
    /// </summary>
    public const string AllRepositoriesFilterString = "all repositories";
    public const string DefaultFilterString = "default";

    /// <summary>
    /// Configures the account type when creating a connection to a Public AWS ECR registy.
    /// </summary>
    public const string PublicAmazonEcrRegistry = "public-ecr";

    /// <summary>
    /// Configures the account type when creating a connection to a Private AWS ECR registy.
    /// </summary>
    public const string PrivateAmazonEcrRegistry = "private-ecr";
}
