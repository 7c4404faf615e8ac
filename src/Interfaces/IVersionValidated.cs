namespace AlsaLix.Interfaces
{
    /// <summary>
    /// Tells whether the device's system version needs the taller search box.
    /// </summary>
    public interface IVersionValidated
    {
        bool BuildVersion();
    }
}
