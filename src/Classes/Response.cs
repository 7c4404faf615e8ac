/*
 * An API outcome: whether it succeeded, its message, any result object.
 */
namespace AlsaLix.Classes
{
    public class Response
    {
        #region Propiedades

        public bool IsSuccess { get; set; }

        public string Message { get; set; }

        public object Result { get; set; }

        #endregion
    }
}
