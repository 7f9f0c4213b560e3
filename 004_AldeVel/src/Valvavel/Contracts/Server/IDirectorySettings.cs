/*
 * Read-only folder settings: tool, temp, destination, original and template folders as
 * DirectoryInfo, plus two local web URLs as strings.
 */
using System.IO;

namespace Valvavel.Contracts.Server {
    public interface IDirectorySettings {
        DirectoryInfo ToolsFolder { get; }
        DirectoryInfo TempFolder { get; }
        DirectoryInfo DestinationFolder { get; }
        DirectoryInfo OriginalFolder { get; }
        DirectoryInfo TemplatesFolder { get; }
        string LocalWwwTemplatesUrl { get; }
        string LocalWwwUrl { get; }
    }
}
