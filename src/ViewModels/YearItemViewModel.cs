/*
 * A year choice; Id and Description are both integers.
 */
namespace AlsaLix.ViewModels
{
    public class YearItemViewModel
    {
        #region  Props

        public int Id { get; set; }

        public int Description { get; set; }

        #endregion
    }
}
