using System;
using System.ComponentModel;
using PrivaVia.Utility;

namespace PrivaVia.Modelling
{
   /// <summary>
   /// A display name given untranslated and localized each time it is read.
   /// </summary>
   [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Event)]
   public class DisplayNameResourceAttribute : DisplayNameAttribute
   {
      public DisplayNameResourceAttribute(string displayName) : base(displayName)
      {
      }

      public override string DisplayName => FileLocalizer.Default.Localize(DisplayNameValue);
   }
}
