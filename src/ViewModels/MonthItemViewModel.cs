/*
 * Item type that exposes Month's members to binding and adds no members of its own.
 */
using GalaSoft.MvvmLight.Command;
using AlsaLix.Classes;
using AlsaLix.Services;

namespace AlsaLix.ViewModels
{
    public class MonthItemViewModel : Month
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
