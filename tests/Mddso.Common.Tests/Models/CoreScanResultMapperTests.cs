/*
 * Checks how a core scan result is read from JSON and mapped to its REST DTO. One test maps a
 * stored sample file and checks a field from each section: file, process, scan, archive, DLP,
 * SBOM, vulnerability and engines. A theory checks when the DTO reports a failed scan. Another
 * theory deserializes an SBOM final verdict whose severity varies between names, numbers and
 * strings.
 */
using System.Text.Json;
using Mddso.Common.Models;
using Mddso.Common.Models.CoreDtos;

namespace Mddso.Common.Tests.Models;

public class CoreScanResultMapperTests
{
    /// <summary>
    /// Uses default serializer options, and the null-forgiving operator assumes every input is a
    /// JSON object.
    /// </summary>
    private static CoreScanResultRest Read(string json) => JsonSerializer.Deserialize<CoreScanResultRest>(json)!;

    [Fact]
    public void Stored_scan_result_json_maps_to_its_rest_dto()
    {
        // The sample is read from Models/Data under the test output folder, so it must be copied
        // there at build time.
        var model = Read(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Models", "Data", "core-scan-result.json")));

        var dto = model.ToDto();

        Assert.Equal("d-001", dto.DataId);
        Assert.Equal("ab12", dto.FileInfo!.Sha256);
        Assert.Equal(2048, dto.FileInfo.FileSize);
        Assert.Equal("Infected", dto.ProcessInfo!.BlockedReason);
        Assert.Equal("Sanitized", dto.ProcessInfo.PostProcessing!.ActionsRan);
        Assert.Equal("EICAR", dto.ScanResults!.ScanDetails["EngineA"].ThreatFound);
        Assert.Equal("inner.txt", Assert.Single(dto.ExtractedFiles!.FilesInArchive!).DisplayName);
        Assert.Equal("Credit card", dto.DlpInfo!.Hits!.DisplayName);
        Assert.Equal(HitEntrySeverity.High, Assert.Single(dto.DlpInfo.Hits.Hits!).Severity);
        Assert.Equal(Severity.High, dto.SbomInfo!.FinalVerdict!.Severity);
        Assert.Equal("CVE-2022-37434",
            Assert.Single(dto.VulnerabilityInfo!.VulnerabilityInfoResult!.DetectedProduct!.Vulnerabilities!).Details!.Cve);
        Assert.Equal("EngineA", Assert.Single(dto.Engines!["av"]).EngName);
        Assert.False(dto.IsFailed);
    }

    [Theory]
    [InlineData("""{"data_id":"x"}""", true)]
    [InlineData("""{"scan_results":{"scan_details":{}},"process_info":{"post_processing":{"actions_failed":"Sanitize"}}}""", true)]
    [InlineData("""{"scan_results":{"scan_details":{}},"process_info":{"post_processing":{"actions_failed":""}}}""", false)]
    public void Failed_means_no_scan_results_or_a_failed_post_processing_action(string json, bool failed)
    {
        Assert.Equal(failed, Read(json).ToDto().IsFailed);
    }

    [Theory]
    [InlineData("\"Critical\"", Severity.Critical)]
    [InlineData("\"medium\"", Severity.Medium)]
    [InlineData("\"no-such-level\"", Severity.Unknown)]
    [InlineData("\"7\"", Severity.Unknown)]
    [InlineData("1", Severity.Low)]
    [InlineData("42", Severity.Unknown)]
    public void Sbom_severity_is_read_leniently(string severity, Severity expected)
    {
        // A minimal final verdict with its other fields filled in, so only the severity value
        // varies between cases.
        var json = "{\"final_verdict\":{\"verdict\":\"Deny\",\"verdict_explanation\":[],\"vulnerable_package_count\":0,"
                   + "\"vulnerability_counts\":{\"critical\":0,\"high\":0,\"medium\":0,\"low\":0,\"unknown\":0},"
                   + "\"severity\":" + severity + "}}";

        var sbom = JsonSerializer.Deserialize<SbomInfo>(json)!;

        Assert.Equal(expected, sbom.FinalVerdict.Severity);
    }
}
