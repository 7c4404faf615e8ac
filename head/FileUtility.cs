using System;
using System.IO;
using AlsaLix.Interfaces;

namespace AlsaLix.Head
{
    /// <summary>The users' photos as files in the app's local data folder, beside its database.</summary>
    public class FileUtility : IFileUtility
    {
        static string PathOf(string fileName) => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), fileName + ".jpg");

        public void SaveFile(string fileName, byte[] bytes) => File.WriteAllBytes(PathOf(fileName), bytes);

        public string GetPictureFromDisk(string fileName) => File.Exists(PathOf(fileName)) ? PathOf(fileName) : string.Empty;
    }
}
