namespace AlsaLix.Classes
{
    /// <summary>
    /// A goal with both of its users, so that the API can register those it does not know yet.
    /// </summary>
    public class ScoreAdminRequest
    {
        #region Propiedades

        public ScoreRequest Score { get; set; }

        public UserRequest UserScorer { get; set; }

        public UserRequest UserAssistant { get; set; }

        #endregion
    }
}
