namespace AlsaLix.Models
{
    public class EvaluationCriteria
    {
        #region Propiedades

        /// <summary>
        /// A string, like ScoreRequest.CriteriaId, which carries the chosen criterion.
        /// </summary>
        public string CriteriaId { get; set; }

        public string Name { get; set; }

        #endregion
    }
}
