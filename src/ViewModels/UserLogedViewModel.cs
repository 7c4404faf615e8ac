/*
 * The signed-in user's fields as MainViewModel keeps them. UserId becomes AssistantId and RolType
 * becomes AssignedBy when a goal is sent. These properties raise no change events.
 */
using Xamarin.Forms;

namespace AlsaLix.ViewModels
{
    /// <summary>
    /// The signed-in user, as MainViewModel.LoadUser and LoadUsers fill it.
    /// </summary>
    public class UserLogedViewModel
    {
        #region  Props

        public string UserId { get; set; }

        public string FullName { get; set; }

        public string Email { get; set; }

        public string City { get; set; }

        public string Phone { get; set; }

        public string JobTitle { get; set; }

        public string Department { get; set; }

        public string PhraseOfDay { get; set; }

        public string RolType { get; set; }

        public int Goal { get; set; }

        public ImageSource ImageSource { get; set; }

        #endregion
    }
}
