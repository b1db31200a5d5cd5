/*
 * Holds one extracted archive member's scan outcome, linked to a scan result and a parent, and
 * parses its raw JSON core result into a typed object as soon as the string is assigned.
 */
using Mddso.Common.Models;
using jalridex.mdss.database.common;
using System.Text.Json;

namespace Mddso.Common.Data.Entities.ExtendedEntities;

public class ArchiveScanResult
{
    private readonly string _coreResultString;

    public required string Id { get; init; }
    public required string ScanResultId { get; init; }
    public required string ParentId { get; init; }
    public required string CoreResultString
    {
        get => _coreResultString;
        // Deserializing inside the init accessor means CoreResult is populated once construction
        // finishes; malformed JSON throws from JsonSerializer, and a JSON null literal is turned
        // into an InvalidOperationException.
        init
        {
            _coreResultString = value;
            CoreResult = JsonSerializer.Deserialize<CoreScanResultRest>(_coreResultString) ?? throw new InvalidOperationException("Failed to deserialize CoreResultString for archive.");
        }
    }
    public CoreScanResultRest CoreResult { get; private set; }
    public required ResultI ResultI { get; init; }
    public required int ScanAllResultI { get; init; }
    public int? Vulnerabilities { get; init; }
    public bool? HasVulnerability { get; init; }
    public long? DlpVerdict { get; init; }
    public int? TotalDetections { get; init; }
}
