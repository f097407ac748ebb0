/*
 * Event arguments that carry one settable file name string.
 */
using System;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    public class OnFilesChangedArgs : EventArgs
    {
        public OnFilesChangedArgs() : base() { }

        public string FileName { get; set; }
    }
}
