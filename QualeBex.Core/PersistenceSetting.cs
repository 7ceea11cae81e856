/*
 * Keeps a named block of saved settings bytes together with a key and a Telerik
 * PERSISTENCELOCATIONS value.
 */
using System;
using Telerik.Windows.Persistence.Services;

namespace QualeBex.Core
{
    public class PersistenceSetting
    {
        public Int32 Key { get; set; }
        public PERSISTENCELOCATIONS Location { get; set; }
        public String Name { get; set; }
        public byte[] SettingsStream { get; set; }
    }
}
