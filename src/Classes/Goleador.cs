namespace AlsaLix.Classes
{
    /// <summary>
    /// The top scorer of a month, as GetMonthScorer returns it.
    /// </summary>
    public class Goleador
    {
        #region Propiedades

        public string UserId { get; set; }

        public string FullName { get; set; }

        public int Goals { get; set; }

        #endregion
    }
}
