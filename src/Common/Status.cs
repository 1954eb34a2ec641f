namespace Calnorel.AlcoAgent.Common
{
    /// <summary>
    /// Switch value of the General options in Config.ini; "active" (1) turns an option on.
    /// </summary>
    public enum Status
    {
        inactive = 0,
        active = 1
    }
}
