/*
 * A phrase of the day, carried as its Description text.
 */
namespace AlsaLix.Classes
{
    public class PhraseForDay
    {
        #region Propiedades

        public string Description { get; set; }

        #endregion
    }
}
