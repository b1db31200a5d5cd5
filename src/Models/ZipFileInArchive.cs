/*
 * FileStream forwards get and set to ZipFileStream, so both names always refer to one stream.
 */
namespace Mddso.Common.Models;

public class ZipFileInArchive : FileInArchive
{
    public required Stream ZipFileStream { get; set; }
    public override Stream FileStream { get => ZipFileStream; set => ZipFileStream = value; }
}
