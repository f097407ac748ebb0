namespace PrivaVia.Utility
{
   /// <summary>
   /// Marks a class as a domain event that <see cref="DomainEvents.Raise{T}"/> hands to its handlers.
   /// </summary>
   public interface IDomainEvent
   {
   }
}
