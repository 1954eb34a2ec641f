using System.IO;
using System.Globalization;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;
using Calnorel.AlcoAgent.Common;
using Microsoft.Extensions.Options;

namespace Calnorel.AlcoAgent.Proxy.Services;

public class LogCleaningServices
{
    private ConfigurationStoragesData storagesData;
    private readonly string currentPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log.txt");
    public LogCleaningServices(IOptions<ConfigurationStoragesData> storages)
    {
        storagesData = storages.Value;
    }

    //Метод GetAllStrings возвращает лист строк
    public async Task<List<string>> GetAllStrings()
    {
        List<string> resultList = new List<string>();
        // Text from '#' onward is dropped and the rest trimmed. For example, "a # b" gives "a". A
        // line starting with '#' is skipped. Lines without '#' are kept untrimmed.
        string[] lines = await File.ReadAllLinesAsync(currentPath);

        foreach (var item in lines)
        {
            if (!item.Contains("#"))
            {
                resultList.Add(item);
            }
            else
            {
                int index = item.IndexOf("#");
                string result = item.Remove(index);

                if (!string.IsNullOrEmpty(result))
                {
                    resultList.Add(result.Trim());
                }
            }
        }
        return resultList;
    }

    // Метод DeleteAllLines Удаляет строки по текущему времени минус срок хранения логов
    public async Task DeleteAllLines(DateTime currentTime)
    {
        // The file is emptied before the kept lines are rewritten.
        string[] lines = await File.ReadAllLinesAsync(currentPath);
        await File.WriteAllTextAsync(currentPath, string.Empty);

        List<string> toWriteLines = new List<string>();
        bool keep = true;
        foreach (string line in lines)
        {
            string datelog = line.Split('/')[0]; // получаем дату из файла 
            string datelog1 = datelog.Trim(); // очищаем от пробелов пр. функции
            // A line without the stamp written by LogService.WriteAsync, such as the rest of a
            // message with a newline, is kept or dropped with the stamped line above it.
            if (DateTime.TryParseExact(datelog1, "yyyy-MM-dd-HH-mm-ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dateLogCurrent))  //десериализуем в DATETIME
            {
                // With LogPeriod 7, a line is kept only if stamped after midnight seven days back.
                keep = dateLogCurrent > currentTime.AddDays(-storagesData.LogPeriod);
            }
            if (keep)
            {
                toWriteLines.Add(line);
            }
        }
        await File.WriteAllLinesAsync(currentPath, toWriteLines);
    }
    
}
