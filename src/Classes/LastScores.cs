using System;

namespace AlsaLix.Classes
{
    /// <summary>
    /// A goal that the signed-in user received: who gave it, the reason and when.
    /// </summary>
    public class LastScores
    {
        #region Propiedades

        public string Assistant { get; set; }

        public string Comment { get; set; }

        public DateTime DateScore { get; set; }

        #endregion
    }
}
