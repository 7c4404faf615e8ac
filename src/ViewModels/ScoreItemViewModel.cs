/*
 * Item type for the last-scores list; MainViewModel.LastUserScores fills its inherited Assistant,
 * Comment and DateScore.
 */
using AlsaLix.Classes;
using AlsaLix.Services;

namespace AlsaLix.ViewModels
{
    public class ScoreItemViewModel : LastScores
    {
        #region Attributes



        #endregion

        #region  Props



        #endregion

        #region Builders



        #endregion

        #region Commands

        #endregion


    }
}
