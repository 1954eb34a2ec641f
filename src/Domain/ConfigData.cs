/*
 * Loads settings from Config.ini in the application's base directory into static fields.
 * GetStringFromConfig strips # comments, and GetDataFromConfig tests each remaining line against
 * known keys by substring, in a fixed order where the first match wins. Flags take enable or
 * disable, periods are integers, and paths and the database name are quoted. AddPattern lines
 * build document patterns, and a BaseAddress line that mentions localhost fills targetHost.
 * StartCleaningTask purges stored records and log lines relative to today's date.
 */
using System.IO;
using Calnorel.AlcoAgent.Proxy.Services;

namespace Calnorel.AlcoAgent.Proxy.Domain
{
    public static class ConfigData
    {
        /// <summary>
        /// Each field keeps its default until GetDataFromConfig runs; a key absent from the file
        /// leaves its default.
        /// </summary>
        public static bool deleteRequestFiles = false;
        public static bool deleteBaseRecords = false;
        public static bool filter = false;
        public static bool saveUnrecognizedFiles = false;
        /// <summary>
        /// Each AddPattern line appends one entry and nothing here clears the list, so loading
        /// twice adds every pattern again.
        /// </summary>
        public static List<DocumentPattern> documentPatterns = new List<DocumentPattern>();
        /// <summary>
        /// Both periods stay 0 unless StoragePeriod= or LogPeriod= lines set them.
        /// </summary>
        public static int storagePeriod = 0;
        public static int logPeriod = 0;
        public static String temporaryFilesPath = string.Empty;
        public static String mainDirectory = string.Empty;
        public static String databasename = string.Empty;
        public static bool isStarted = false;
        /// <summary>
        /// Filled in place from the BaseAddress line; its properties stay null if the file has no
        /// such line.
        /// </summary>
        public static MyHost targetHost = new MyHost();


        /// <summary>
        /// Keeps only the meaningful text of each line. Text from the first # onward is cut off,
        /// and a line starting with # becomes empty and is dropped. Lines without # pass through
        /// untrimmed, while cut lines are trimmed, e.g. "filter=enable  # note" becomes
        /// "filter=enable". File.ReadAllLines throws if the file is missing.
        /// </summary>
        public static List<String> GetStringFromConfig()
        {
            List<String> rawConfig = new List<String>();

            String[] strs = File.ReadAllLines(AppDomain.CurrentDomain.BaseDirectory + "\\Config.ini");
            foreach (String str in strs)
            {
                if (!str.Contains("#"))
                {
                    rawConfig.Add(str);
                }
                else
                {
                    int indexChar = str.IndexOf("#");
                    String afterParsingString = str.Remove(indexChar);
                    if (!String.IsNullOrEmpty(afterParsingString))
                    {
                        rawConfig.Add(afterParsingString.Trim());
                    }
                }
            }
            return rawConfig;
        }

        /// <summary>
        /// Because every check uses Contains and runs in this order, a line is handled only by the
        /// first key it contains, e.g. a line holding both "filter" and "StoragePeriod=" sets only
        /// the filter flag.
        /// </summary>
        public static void GetDataFromConfig()
        {
            List<string> rawConfig = GetStringFromConfig();
            if (rawConfig != null && rawConfig.Count > 0)
            {
                foreach (String str in rawConfig)
                {
                    if (str.Contains("delete_request_files"))
                    {
                        // enable is tested first; a line with neither word leaves the flag
                        // unchanged.
                        if (str.Contains("enable"))
                        {
                            deleteRequestFiles = true;
                        }
                        else if (str.Contains("disable"))
                        {
                            deleteRequestFiles = false;
                        }
                    }
                    else if (str.Contains("delete_base_records"))
                    {
                        if (str.Contains("enable"))
                        {
                            deleteBaseRecords = true;
                        }
                        else if (str.Contains("disable"))
                        {
                            deleteBaseRecords = false;
                        }
                    }
                    else if (str.Contains("filter"))
                    {
                        if (str.Contains("enable"))
                        {
                            filter = true;
                        }
                        else if (str.Contains("disable"))
                        {
                            filter = false;
                        }
                    }
                    else if (str.Contains("save_unrecognized_files"))
                    {
                        if (str.Contains("enable"))
                        {
                            saveUnrecognizedFiles = true;
                        }
                        else if (str.Contains("disable"))
                        {
                            saveUnrecognizedFiles = false;
                        }
                    }
                    else if (str.Contains("AddPattern DocType="))
                    {
                        // Splits the line into whitespace-separated tokens, drops the leading
                        // AddPattern token, then reads DocType=value as the document type and
                        // every other name=value token as a parameter pair.
                        DocumentPattern documentPattern = new DocumentPattern();

                        List<String> rawParameters = new List<String>();
                        List<Char> chars = new List<Char>();
                        int whitespaceCount = 0;
                        // Runs one step past the end so the final token, if any, is flushed; a
                        // run of whitespace splits only once, e.g. "AddPattern  DocType=A  x=y "
                        // gives "AddPattern", "DocType=A", "x=y".
                        for (int i = 0; i <= str.Length; ++i)
                        {
                            if (i != str.Length)
                            {
                                if (!Char.IsWhiteSpace(str[i]))
                                {
                                    whitespaceCount = 0;
                                    chars.Add(str[i]);

                                }
                                else if (Char.IsWhiteSpace(str[i]) && whitespaceCount == 0)
                                {
                                    ++whitespaceCount;
                                    rawParameters.Add(new string(chars.ToArray()));
                                    chars.Clear();
                                }
                                else if (Char.IsWhiteSpace(str[i]) && whitespaceCount > 0)
                                {
                                    continue;
                                }
                            }
                            else if (chars.Count > 0)
                            {
                                rawParameters.Add(new string(chars.ToArray()));
                                chars.Clear();
                            }
                        }
                        rawParameters.RemoveAt(0); // убираем "AddPattern"
                        foreach (String parameter in rawParameters)
                        {
                            if (parameter.Contains("DocType"))
                            {
                                int start = "DocType=".Length;
                                // Takes everything after the 8 characters of "DocType=", e.g.
                                // "DocType=WayBill" gives "WayBill".
                                documentPattern.DocumentType = parameter.Substring(start, parameter.Length - start);
                            }
                            else
                            {
                                Console.WriteLine(parameter);
                                // Splits at the first =, so "qty=Item/Quantity" adds "qty" to the
                                // database list and "Item/Quantity" to the XML list. The two lists
                                // grow together, so index i in one matches index i in the other. A
                                // token without = makes IndexOf return -1 and Substring throw.
                                int index = parameter.IndexOf("=");
                                documentPattern.databaseParameterList.Add(parameter.Substring(0, index));
                                int shift = index + 1;
                                documentPattern.xmlParameterList.Add(parameter.Substring(shift, parameter.Length - shift));
                            }
                        }
                        documentPatterns.Add(documentPattern);
                        rawParameters.Clear();
                    }
                    else if (str.Contains("StoragePeriod="))
                    {
                        int index = str.IndexOf("StoragePeriod=");
                        // 14 is the length of "StoragePeriod="; the rest of the line is the value.
                        index += 14;
                        int length = str.Length - index;
                        String s = str.Substring(index, length);
                        // int.Parse accepts surrounding whitespace but throws on non-numeric text,
                        // e.g. "StoragePeriod=30" sets 30.
                        storagePeriod = int.Parse(s);
                    }
                    else if (str.Contains("LogPeriod="))
                    {
                        int index = str.IndexOf("LogPeriod=");
                        // 10 is the length of "LogPeriod="; the rest of the line is the value.
                        index += 10;
                        int length = str.Length - index;
                        String s = str.Substring(index, length);
                        logPeriod = int.Parse(s);
                    }
                    else if (str.Contains("temporary_files_fullpath"))
                    {
                        // Everything after the key is the value, and its first and last characters
                        // are dropped, e.g. temporary_files_fullpath="C:\tmp" gives C:\tmp.
                        // mainDirectory and databaseName follow the same rule, and a value shorter
                        // than two characters makes Substring throw.
                        String temp = "temporary_files_fullpath=";
                        int index = str.IndexOf(temp);
                        index += temp.Length;
                        String s = str.Substring(index, str.Length - index);
                        temporaryFilesPath = s.Substring(1, s.Length - 2); // убирает кавычки
                    }
                    else if (str.Contains("mainDirectory"))
                    {
                        String temp = "mainDirectory=";
                        int index = str.IndexOf(temp);
                        index += temp.Length;
                        String s = str.Substring(index, str.Length - index);
                        mainDirectory = s.Substring(1, s.Length - 2);
                    }
                    else if (str.Contains("databaseName"))
                    {
                        String temp = "databaseName=";
                        int index = str.IndexOf(temp);
                        index += temp.Length;
                        String s = str.Substring(index, str.Length - index);
                        databasename = s.Substring(1, s.Length - 2);
                    }
                    else if (str.Contains("BaseAddress") && str.Contains("localhost"))
                    {
                        // Splits on single spaces only. A token containing BaseAddress becomes
                        // Name and one containing localhost becomes HostAddress, each keeping the
                        // whole token text; a later matching token overwrites an earlier one.
                        String[] words = str.Split(' ');
                        foreach (String target in words)
                        {
                            if (target.Contains("BaseAddress"))
                            {
                                targetHost.Name = target;
                            }
                            else if (target.Contains("localhost"))
                            {
                                targetHost.HostAddress = target;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Passes local midnight of the current day to both services and awaits record deletion
        /// fully before log deletion starts, so an exception from the first call skips the second.
        /// </summary>
        public static async Task StartCleaningTask(LogCleaningServices logService, StorageCleaningService storageService)
        {
            DateTime currentDate = DateTime.Now.Date;

            await storageService.DeleteAllRecords(currentDate);
            await logService.DeleteAllLines(currentDate);
        }
    }

    /// <summary>
    /// Holds the two raw tokens taken from the BaseAddress line.
    /// </summary>
    public class MyHost
    {
        public String Name { get; set; }
        public String HostAddress { get; set; }
    }
}
