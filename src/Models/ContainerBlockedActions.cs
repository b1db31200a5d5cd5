/*
 * Positional record of a keep flag and copy remediation, and equality compares both values.
 */
namespace Mddso.Common.Models;

public sealed record ContainerBlockedActions(bool Keep, CopyRemediation Copy);
