/*
 * Extends the single-setting update arguments with a custom type name and its value, both kept as
 * plain strings.
 */
using PrivaVia.DBAppSettings.DTOs;
using System;

namespace PrivaVia.DBAppSettings.Args
{
    [Serializable]
    public class UpdateCustomDBAppSettingArgs : UpdateDBAppSettingArgs
    {
        public string? CustomDTOTypeName { get; set; }
        public string? CustomDTOValue { get; set; }
        public UpdateCustomDBAppSettingArgs()
        {
        }
    }
}
