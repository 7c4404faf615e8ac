namespace AlsaLix.Interfaces
{
    /// <summary>
    /// Keeps the users' photos on the device.
    /// </summary>
    public interface IFileUtility
    {
        void SaveFile(string fileName, byte[] bytes);

        /// <summary>
        /// The path of the saved file, or empty when there is none.
        /// </summary>
        string GetPictureFromDisk(string fileName);
    }
}
