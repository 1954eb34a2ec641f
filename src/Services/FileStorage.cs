/*
 * Stores request documents as files in the folder named by temporary_files_fullpath and creates
 * that folder on construction. SaveAsync picks a random file name, while SaveAsyncByUrl takes the
 * caller's name. Both copy the stream and rewind it when possible so the caller can read it again.
 * GetStream opens a stored file for reading, and DeleteAsync removes one only when the
 * delete_request_files option is active.
 */
using Calnorel.AlcoAgent.Common;
using Calnorel.AlcoAgent.Proxy.Contracts;
using Microsoft.Extensions.Options;
using System.Security.AccessControl;
using System.Security.Policy;

namespace Calnorel.AlcoAgent.Proxy.Services;

public class FileStorage : IFileStorage
{
    private readonly LogService _logService;
    private readonly ConfigurationStoragesData storagesData;
    private readonly ConfigurationGeneralData generalData;
    private string PathToFolder => storagesData.temporary_files_fullpath;
    // Метод FileStorage задает путь для хранения документов в папке
    public FileStorage(LogService logService,IOptions<ConfigurationStoragesData> storages,IOptions<ConfigurationGeneralData> general)
    {
        storagesData = storages.Value;
        generalData = general.Value;
        Directory.CreateDirectory(PathToFolder);
        _logService = logService;
    }
    // Метод SaveAsync обрабатывает документ из стрима и сохраняет его в папку , возвращает путь к сохраненному файлу
    public async Task<string> SaveAsync(Stream stream, bool isRecognized)
    {
        var fileName = Path.GetRandomFileName();

        var fullPath = Path.Combine(PathToFolder, fileName);

        await using var fileStream = File.Create(fullPath);

        await stream.CopyToAsync(fileStream);

        // Only a seekable stream is rewound; a forward-only stream is left at its end after the
        // copy.
        if (stream.CanSeek)
        {
            stream.Seek(0, SeekOrigin.Begin);
        }

        return fullPath;
    }

    public async Task SaveAsyncByUrl(Stream stream, string filename)
    {
        

        var fullPath = Path.Combine(PathToFolder, filename);

        // File.Create replaces any existing file with the same name, so saving the same filename
        // twice keeps only the last content.
        await using var fileStream = File.Create(fullPath);

        await stream.CopyToAsync(fileStream);

        if (stream.CanSeek)
        {
            stream.Seek(0, SeekOrigin.Begin);
        }

        
    }

    public Stream GetStream(string fileName)
    {
        var fullPath = Path.Combine(PathToFolder, fileName);

        // The returned stream is open and owned by the caller, who has to dispose it to release
        // the file.
        var fileStream = File.OpenRead(fullPath);

        return fileStream;
    }
    // Метод DeleteAsync удаляет файл из папки
    public async Task DeleteAsync(string fileName)
    {
        // Files are deleted only when delete_request_files is active.
        if (generalData.delete_request_files == Status.active)
        {
            // GetFileName drops any directory part, so a full path and a bare name both map to the
            // same file in the storage folder.
            var fileNm = Path.GetFileName(fileName); // получаем наименование файла
            var fullPath = Path.Combine(PathToFolder, fileNm);
            // File.Delete raises no error when the file is already absent.
            File.Delete(fullPath);
            await _logService.WriteLogAsync(this, "метод Delete сработал ");
        }
        else
        {
            await _logService.WriteLogAsync(this, "в Конфиге отключена опция удаления файлов ");
        }

    }
}
