/*
 * Deletes queue rows and stored files that are older than StoragePeriod days, counted back from
 * the time passed in.
 */
using Calnorel.AlcoAgent.Common;
using Calnorel.AlcoAgent.Proxy.Data;
using Calnorel.AlcoAgent.Proxy.Domain;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using System;
using System.Threading.Tasks;
using System.IO;
using System.Linq;
using Calnorel.AlcoAgent.Proxy.Contracts;

namespace Calnorel.AlcoAgent.Proxy.Services;

public class StorageCleaningService
{
    private readonly AgentDataContext _agentDataContext;
    private ConfigurationStoragesData storagesData;
    public StorageCleaningService(AgentDataContext agentDataContext, IOptions<ConfigurationStoragesData> storages)
    {
        _agentDataContext = agentDataContext;
        storagesData = storages.Value;
    }

    // Метод DeleteAllRecords удаляет файлы в папке и записи БД
    // в зависимости от срока хранения логов
    public async Task DeleteAllRecords(DateTime currentTime)
    {
        // Example: a currentTime at midnight with StoragePeriod 30 removes rows and files created
        // before midnight 30 days earlier.
        var dateToBeDeleted = currentTime.AddDays(-storagesData.StoragePeriod);

        var queryDB = _agentDataContext.QueuedDocuments
            .Where(c => c.CreatedOn < dateToBeDeleted);
        // Any runs its own query. RemoveRange then loads the matching rows and marks them deleted,
        // and SaveChangesAsync issues the deletes.
        if (queryDB.Any())
        {
            _agentDataContext.QueuedDocuments.RemoveRange(queryDB);
            await _agentDataContext.SaveChangesAsync();
        }

        // то что относится к папке , очищение через срок хранилища self
        string[] files = Directory.GetFiles(storagesData.temporary_files_fullpath);

        // Directory.GetFiles lists only files directly in the folder, so subfolders are not
        // checked.
        foreach (var file in files)
        {
            var fileInfo = new FileInfo(file);
            // CreationTime is local time, which matches the local DateTime.Now.Date that
            // DocumentQueueWatcher passes in.
            if (fileInfo.CreationTime < dateToBeDeleted)
            {
                fileInfo.Delete();
            }
        }
    }
}
