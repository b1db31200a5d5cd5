/*
 * Immutable, value-compared record pairing a keep flag with copy remediation settings.
 */
namespace Mddso.Common.Models;

public sealed record ContainerAllowedActions(bool Keep, CopyRemediation Copy);
