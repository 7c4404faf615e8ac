using System;

namespace AlsaLix.Services
{
    public class ValidationService
    {
        #region Atributes

        DataService dataService;

        #endregion

        #region Constructor

        public ValidationService()
        {
            dataService = new DataService();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns false only when a stored token exists and its ExpiresOn has passed. If no token
        /// is stored, it returns true.
        /// </summary>
        public bool ValidationToken() {

            //Take Current Time
            // Local time is used, so the stored ExpiresOn has to be in local time for the
            // comparison to hold.
            DateTime currentTime = DateTime.Now;
            bool isValid = true;

            //Read the Token in the Datatable
            var token = dataService.GetToken();


            //Compare the stored Expiration Time with the current time to Validate the Token
            if (token != null && token.ExpiresOn <= currentTime)
            {

                // A token whose expiry equals the current time counts as expired.
                isValid = false;

            }

            return isValid;
        }

        #endregion
    }
}
