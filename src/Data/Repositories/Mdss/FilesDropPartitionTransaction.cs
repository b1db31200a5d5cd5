/*
 * Supplies the files table's settings to the inherited drop-partition transaction: the table name,
 * files_0001_01 as its infinite partition, and an anchored pattern of files_ then four digits, an
 * underscore and two digits.
 */
using System.Text.RegularExpressions;
using Npgsql;
using jalridex.mdss.database.common;

namespace Mddso.Common.Data.Repositories.Mdss;

internal partial class FilesDropPartitionTransaction : DropPartitionTransaction
{
    protected override string TableName { get; set; } = "files";
    protected override Regex PartitionNameRegex { get; set; } = FilesPartitionNameRegex();
    protected override string InfinitePartitionName { get; set; } = "files_0001_01";

    [GeneratedRegex(@"^files_\d{4}_\d{2}$", RegexOptions.Compiled)]
    private static partial Regex FilesPartitionNameRegex();
}
