/*
 * Value-compared immutable record pairing a keep flag with copy remediation settings.
 */
namespace Mddso.Common.Models;

public sealed record BinaryAllowedActions(bool Keep, CopyRemediation Copy);
