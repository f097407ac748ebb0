/*
 * Handles events of type T, which must implement IDomainEvent.
 */
namespace PrivaVia.Utility
{
   public interface IDomainEventHandler<T> where T : IDomainEvent
   {
      void Handle(T e);
   }
}
