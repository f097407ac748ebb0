/*
 * Marks an object that exposes a message text meant for users.
 */
namespace PrivaVia.ErrorHandling
{
   public interface IHaveMessageForUsers
   {
      #region Members

      string MessageForUsers { get; }

      #endregion
   }
}
