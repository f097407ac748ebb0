namespace PrivaVia.Castle
{
   /// <summary>
   /// A dependency resolved from the container when it is used, not when its holder is made; as a
   /// struct, an unset field or property of this type is ready to use.
   /// </summary>
   public struct LazyLoadedDependency<T>
   {
      public T Instance => ObjectContainer.Resolve<T>();
   }
}
