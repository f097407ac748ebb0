/*
 * Bundles many single-setting updates under one Confirmed flag; the constructor starts UpdateArgs
 * as an empty list, so it is not null after construction.
 */
using System.Collections.Generic;

namespace PrivaVia.DBAppSettings.Args
{
    public class MassUpdateDBAppSettingArgs : IUserConfirmationArgs
    {
        public List<UpdateDBAppSettingArgs> UpdateArgs { get; set; }
        public bool Confirmed { get; set; }

        public MassUpdateDBAppSettingArgs()
        {
            UpdateArgs = new List<UpdateDBAppSettingArgs>();
        }
    }
}
