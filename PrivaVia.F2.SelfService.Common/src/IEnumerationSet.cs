/*
 * Contract for sets of named members: it reads the selected member names and sets members from a
 * sequence of names.
 */
using PrivaVia.Utility;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace PrivaVia.F2.SelfService.Common
{
    public interface IEnumerationSet
    {
        IEnumerable<string> GetSelectedItems();
        void SetMembersByStringSequence(IEnumerable<string> members);
    }
}
