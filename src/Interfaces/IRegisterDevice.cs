namespace AlsaLix.Interfaces
{
    /// <summary>
    /// Registers the device for push notifications.
    /// </summary>
    public interface IRegisterDevice
    {
        void RegisterDevice();
    }
}
