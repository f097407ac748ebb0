/*
 * Exception type whose only addition to Exception is a message constructor.
 */
using System;

namespace PrivaVia.Product.F2.Common
{
    public class SecurityGroupException : Exception
    {
        public SecurityGroupException(string msg)
            : base(msg)
        {
        }
    }
}
