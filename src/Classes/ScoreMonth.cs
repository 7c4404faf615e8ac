namespace AlsaLix.Classes
{
    /// <summary>
    /// A scorer of the current month.
    /// </summary>
    public class ScoreMonth
    {
        #region Propiedades

        public string FullName { get; set; }

        public string Id { get; set; }

        #endregion
    }
}
