/*
 * Holds an enabled flag and a rescan interval in days. JSON goes through the custom converter
 * named below instead of default property mapping.
 */
using System.Text.Json.Serialization;
using Mddso.Common.Converters;

namespace Mddso.Common.Models;

[JsonConverter(typeof(FileDiscoveryFilterConfigurationConverter))]
public class FileDiscoveryFilterConfiguration
{
    public required bool IsEnabled { get; init; }
    public required int DaysBeforeRescan { get; init; } 
}
