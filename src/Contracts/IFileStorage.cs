using System.IO;
using System.Threading.Tasks;

namespace Calnorel.AlcoAgent.Proxy.Contracts;

/// <summary>
/// Contract for storing document files by recognition status, reading them back as streams and
/// deleting them. The identifier returned by SaveAsync is the value the name-based members take,
/// while SaveAsyncByUrl returns nothing, so its callers must keep the filename they pass.
/// </summary>
public interface IFileStorage
{
    /// <summary>
    ///     Saves a file from a <paramref name="stream" /> to the storage with the specified
    ///     <paramref name="isRecognized" /> tag
    /// </summary>
    /// <param name="stream">File content</param>
    /// <param name="isRecognized"> Where the file needs to be saved (Recognized/NotRecognized) </param>
    /// <returns> Identifier of the saved file </returns>
    Task<string> SaveAsync(Stream stream, bool isRecognized);

    /// <summary>
    ///     Saves a file from a <paramref name="stream" /> under the specified <paramref name="filename" />
    /// </summary>
    /// <param name="stream">File content</param>
    /// <param name="filename">Preferred name for the saved file</param>
    Task SaveAsyncByUrl(Stream stream, string filename);

    /// <summary>
    ///     Gets a file stream by its <paramref name="fileName" />
    /// </summary>
    /// <param name="fileName"> Name of the file </param>
    /// <returns> File stream </returns>
    Stream GetStream(string fileName);

    /// <summary>
    ///     Deletes a file by its <paramref name="fileName" />
    /// </summary>
    /// <param name="fileName"> Name of the file </param>
    Task DeleteAsync(string fileName);
}
