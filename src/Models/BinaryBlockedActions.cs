/*
 * Immutable record holding a keep flag plus copy and package-delete remediation settings.
 */
namespace Mddso.Common.Models;

public sealed record BinaryBlockedActions(bool Keep, CopyRemediation Copy, PackageDeleteRemediation PackageDelete);
