/*
 * Serializable class with no members beyond its empty parameterless constructor.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace PrivaVia.F2.SelfService.Common.DataTypes
{
    [Serializable]
    public class Document
    {
        public Document()
        {
        }
    }
}
