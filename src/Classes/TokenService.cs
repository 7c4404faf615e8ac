using System;
using SQLite;

namespace AlsaLix.Classes
{
    /// <summary>
    /// The API token and its expiry, stored by DataService and read by ValidationService.
    /// </summary>
    public class TokenService
    {
        #region Propiedades

        [PrimaryKey]
        public string AccessToken { get; set; }

        public DateTime ExpiresOn { get; set; }

        #endregion
    }
}
