namespace Calnorel.AlcoAgent.Common
{
    /// <summary>
    /// Section "Storages" of Config.ini; the periods are whole days.
    /// </summary>
    public class ConfigurationStoragesData
    {
        public string databaseName { get; set; }
        public string temporary_files_fullpath { get; set; }
        public int StoragePeriod { get; set; }
        public int LogPeriod { get; set; }
    }
}
