/*
 * An empty interface that declares no members for callers to use.
 */
namespace Mddso.Common.Services.Interfaces;

public interface IScannedFileManagementService;
