/*
 * Reuses EvaluationCriteria unchanged as a view model, adding only an empty constructor.
 */
namespace AlsaLix.ViewModels
{
    using AlsaLix.Models;

    public class EvaluationCriteriaViewModel : EvaluationCriteria
    {
        #region Constructors

        public EvaluationCriteriaViewModel()
        {
            
        }

        #endregion
    }
}
