/*
 * A month as a numeric Id with its Description text.
 */
namespace AlsaLix.Classes
{
    public class Month
    {
        #region Propiedades

        public int Id { get; set; }

        public string Description { get; set; }

        #endregion
    }
}
