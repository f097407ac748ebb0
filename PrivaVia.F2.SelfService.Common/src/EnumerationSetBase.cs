/*
 * Base for sets whose members are bool properties; members are switched on by name through
 * reflection, and subclasses report the selection.
 */
using System;
using System.Collections.Generic;

namespace PrivaVia.F2.SelfService.Common
{
    public abstract class EnumerationSetBase : IEnumerationSet
    {
        public abstract IEnumerable<string> GetSelectedItems();

        /// <summary>
        /// Names with no matching property are skipped, and members already set stay set.
        /// </summary>
        public void SetMembersByStringSequence(IEnumerable<string> members)
        {
            foreach (var member in members)
            {
                TryCheckSetMember(member);
            }
        }

        public bool TryCheckSetMember(string setMember)
        {
            Type enumSetType = this.GetType();
            // The lookup matches public property names exactly, case included; the property must
            // accept a bool.
            System.Reflection.PropertyInfo memberSetProperty = enumSetType.GetProperty(setMember);

            if (memberSetProperty != null)
            {
                memberSetProperty.SetValue(this, true);
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
