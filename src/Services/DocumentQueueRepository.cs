/*
 * Keeps the queue of incoming documents as rows in the QueuedDocuments table of AgentDataContext
 * and records changes in the log files of LogService. A row counts as delivered once its
 * ServerResponse is 200. GetOldestAvailableAsync hands out the oldest row without that code,
 * UpdateServerResponse sets it, and IsRecordAlreadyExist reports whether a matching row already
 * has it. RemoveAsync deletes a row only when the delete_base_records option is active.
 */
using Calnorel.AlcoAgent.Common;
using Calnorel.AlcoAgent.Proxy.Contracts;
using Calnorel.AlcoAgent.Proxy.Data;
using Calnorel.AlcoAgent.Proxy.Domain;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;
using System.Threading.Channels;

namespace Calnorel.AlcoAgent.Proxy.Services;

public class DocumentQueueRepository : IDocumentQueueRepository
{
    private readonly AgentDataContext _agentDataContext;
    /// <summary>
    /// Read once in the constructor, so this instance keeps the delete_base_records value it was
    /// built with.
    /// </summary>
    private readonly ConfigurationGeneralData generalData;
    private readonly LogService _logService;
    

    public DocumentQueueRepository(AgentDataContext agentDataContext, LogService logService,IOptions<ConfigurationGeneralData> general)
    {
        _logService = logService;
        _agentDataContext = agentDataContext;
        generalData = general.Value;
    }

    // Метод AddAsync добавляеn пришедший документ
    // в BD таблицу QueuedDocuments
    public async Task AddAsync(QueuedDocument document)
    {
        await _agentDataContext.QueuedDocuments
            .AddAsync(document);

        // SaveChangesAsync runs before the log write, so AddLog.txt lists only rows that were
        // stored; if the save throws, nothing is logged.
        await _agentDataContext.SaveChangesAsync();

        await _logService.WriteAddLogAsync(this,$"filename : {document.FileName} /  date : {document.Date} /  serverResponse : {document.ServerResponse}");
    }
    
    // Метод RemoveAsync удаляет запись о документе по имени из базы 
    public async Task RemoveAsync(string fileName)
    {
        // Rows are deleted only when delete_base_records is active; otherwise the row stays and
        // only a log line is written.
        if (generalData.delete_base_records == Status.active)
        {
            // SingleAsync throws when no row, or more than one row, has this file name, so the
            // removal needs exactly one match.
            var item = await _agentDataContext.QueuedDocuments
            .SingleAsync(queueItem => queueItem.FileName == fileName);

            _agentDataContext.QueuedDocuments.Remove(item);

            await _agentDataContext.SaveChangesAsync();
            await _logService.WriteLogAsync(this, $"");
        }
        else
        {
            await _logService.WriteLogAsync(this, $"в Конфиге отключена опция удаления записей из БД");
        }
    }

    // Метод GetOldestAvailableAsync ищет в БД документ
    // который ранее не был обработан сервером ( код 200 не получен  )
    public async Task<QueuedDocument?> GetOldestAvailableAsync(CancellationToken cancellationToken)
    {
        // Ordering by CreatedOn before FirstOrDefaultAsync returns the earliest-created row whose
        // ServerResponse isn't 200, or null when the table is empty or every row has 200.
        var item = await _agentDataContext.QueuedDocuments
            .OrderBy(queueItem => queueItem.CreatedOn)
            .Where(c => c.ServerResponse != 200)
            .FirstOrDefaultAsync(cancellationToken);

        await _logService.WriteLogAsync(this, "");
        return item;
    }

    public async Task<List<QueuedDocument>?> GetAll()
    {
        return await _agentDataContext.QueuedDocuments
            .ToListAsync();
    }

    public async Task<bool> IsRecordAlreadyExist(QueuedDocument document)
    {
        // All rows are loaded and then filtered in memory. Each filter applies only when the
        // incoming field is non-empty, and the result is true only if a surviving row has
        // ServerResponse 200. Example: WBRegId "A", empty Date and ID "7" keep the rows with
        // WBRegId A and ID 7, then ask whether any of them has 200; with all three fields empty,
        // any row with 200 gives true.
        var items = await _agentDataContext.QueuedDocuments
            .ToListAsync();

       if(!string.IsNullOrEmpty(document.WBRegId))
        {
            items = items.Where(c => c.WBRegId == document.WBRegId)
                        .ToList();
        }
       if (!string.IsNullOrEmpty(document.Date))
        {
            items = items.Where(c => c.Date == document.Date)
                        .ToList();
        }
       if (items.Any() && !string.IsNullOrEmpty(document.ID))
        {
            items = items.Where(c => c.ID == document.ID)
                        .ToList();
        }
       if (items.Any())
        {
            items = items.Where(c => c.ServerResponse == 200)
                        .ToList();
        }
        return items.Any();
    }

    // Метод UpdateServerResponse обновляет код ответа сервера в БД
    // Если Код 200 , меняет на 200
    // Если ошибка HttpRequestException остается прежний код
    public async Task UpdateServerResponse(QueuedDocument document)
    {
        // A null file name leaves the table unchanged, and so does a name that matches no row.
        if (document.FileName != null)
        {
            var item = await _agentDataContext.QueuedDocuments
            .FirstOrDefaultAsync(c => c.FileName == document.FileName);

            if (item != null)
            {
                // The log line is written before the change, so it records the previous code.
                await _logService.WriteUpdateLogAsync(this, $"filename : {item.FileName} / serverResponse : {item.ServerResponse}");
                // The code is set to 200 whatever document.ServerResponse holds.
                item.ServerResponse = 200;

                await _agentDataContext.SaveChangesAsync();
                
            }
        }
    }
}
