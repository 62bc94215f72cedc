/*
 * Record of table values: row and column counts, selected row and column counts, and caption and
 * summary as (string, ObjectPath) pairs.
 */
using Tmds.DBus.Protocol;

namespace Activities.Desktop.Linux.Core
{
    internal record TableProperties
    {
        public int NRows { get; set; }
        public int NColumns { get; set; }
        public (string, ObjectPath) Caption { get; set; }
        public (string, ObjectPath) Summary { get; set; }
        public int NSelectedRows { get; set; }
        public int NSelectedColumns { get; set; }
    }
}
