/*
 * A plain holder of a person's directory fields, plus ImageSource, PhraseOfDay, RolType and Goal.
 * It has only auto-properties and raises no change notifications, so a view bound to it shows the
 * values present when bound.
 */
using Xamarin.Forms;

namespace AlsaLix.Models
{
    /// <summary>
    /// A colleague of the company directory, as GraphService reads it, or the signed-in user.
    /// </summary>
    public class User
    {
        #region Propiedades

        public string Id { get; set; }

        public string FullName { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Email { get; set; }

        public string City { get; set; }

        public string Phone { get; set; }

        public string JobTitle { get; set; }

        public string Department { get; set; }

        public string Comments { get; set; }

        public string Error { get; set; }

        /// <summary>
        /// A Xamarin.Forms type, so this model depends on Forms and not only on plain data.
        /// </summary>
        public ImageSource ImageSource { get; set; }

        public string PhraseOfDay { get; set; }

        public string RolType { get; set; }

        public int Goal { get; set; }

        #endregion
    }
}
