using System;
using SQLite;

namespace AlsaLix.Classes
{
    /// <summary>
    /// A user as the API stores it; DataService keeps the signed-in one locally.
    /// </summary>
    public class UserRequest
    {
        #region Propiedades

        [PrimaryKey]
        public string UserId { get; set; }

        public string DisplayName { get; set; }

        public string Email { get; set; }

        public string RolType { get; set; }

        public DateTime RegistrationDatetime { get; set; }

        #endregion
    }
}
