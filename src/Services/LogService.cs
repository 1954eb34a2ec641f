/*
 * Appends timestamped lines to separate log files, one file per kind of event, each tied to the
 * public method that writes it. Every async writer goes through WriteAsync, which stamps the line
 * with local time, the caller's type name and the calling member, while WriteLog appends a bare
 * line. One static semaphore serialises all writers across instances and files.
 */
using System.Runtime.CompilerServices;

namespace Calnorel.AlcoAgent.Proxy.Services;
public class LogService
{
    private readonly string _currentPath;


    /// <summary>
    /// Static with a count of one, so only one write runs at a time across every LogService
    /// instance, sync or async.
    /// </summary>
    private static SemaphoreSlim locker = new SemaphoreSlim(1);

    public LogService(string currentPath)
    {
        // Each file name is appended directly to this path with no separator added, so the prefix
        // must carry its own trailing separator to name a folder.
        _currentPath = currentPath;
       
    }
    
    /// <summary>
    /// The caller object only fixes T, whose type name goes into the line; its value isn't written.
    /// CallerMemberName fills memberName with the calling method's name.
    /// </summary>
    public async Task WriteLogAsync<T>(T callerObject, string message, [CallerMemberName] string memberName ="")
    {
       
        await WriteAsync<T>("Log.txt", message, memberName);
    }

    public async Task WriteDispDestAsync<T>(T callerObject, string message, [CallerMemberName] string memberName = "")
    {

       
        await WriteAsync<T>("DispDest.txt", message, memberName);
    }

    public async Task WriteResponseLogAsync<T>(T callerObject, string message, [CallerMemberName] string memberName = "")
    {

        await WriteAsync<T>("ResponseLog.txt", message, memberName);
    }

    public async Task WriteAddLogAsync<T>(T callerObject, string message, [CallerMemberName] string memberName = "")
    {

        await WriteAsync<T>("AddLog.txt", message, memberName);
    }
    public async Task WriteUpdateLogAsync<T>(T callerObject, string message, [CallerMemberName] string memberName = "")
    {

        await WriteAsync<T>("UpdateLog.txt", message, memberName);
    }
    public async Task WriteExceptionAsync<T>(T callerObject, string message, [CallerMemberName] string memberName = "")
    {

        await WriteAsync<T>("Exception.txt", message, memberName);
    }
    public async Task WriteAllUrlsAsync<T>(T callerObject, string message, [CallerMemberName] string memberName = "")
    {

        await WriteAsync<T>("AllUrls.txt", message, memberName);
    }
    public async Task WriteRecByUrlAsync<T>(T callerObject, string message, [CallerMemberName] string memberName = "")
    {

        await WriteAsync<T>("RecByUrl.txt", message, memberName);
    }
    public async Task WriteRecByContentAsync<T>(T callerObject, string message, [CallerMemberName] string memberName = "")
    {

        await WriteAsync<T>("RecByContent.txt", message, memberName);
    }
    private async Task WriteAsync<T>(string fileName, string message, string memberName)
    {
        
        try
        {
            await locker.WaitAsync();
            await using var sw = File.AppendText(_currentPath + fileName);

            // A line looks like "yyyy-MM-dd-HH-mm-ss / класс DocumentQueueRepository / метод
            // AddAsync / message". The stamp before the first '/' is the format
            // LogCleaningServices.DeleteAllLines parses.
            await sw.WriteLineAsync($"{DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss")} / класс {typeof(T).Name} / метод {memberName} / {message}");
            
        }
        finally
        {
            
            // The release sits in finally, so a failed file open or write does not leave the
            // semaphore held.
            locker.Release();
        }
    }

    /// <summary>
    /// This writes the message to Log.txt without a date stamp; DeleteAllLines keeps or drops such a
    /// line with the stamped line above it.
    /// </summary>
    public void WriteLog(string message)
    {
        

        try
        {
            locker.Wait();
            using var sw = File.AppendText(_currentPath + "Log.txt");
            
            sw.WriteLine(message);
        }
        finally
        {
         
            locker.Release();
        }
    }



    







}
