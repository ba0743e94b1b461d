/*
 * A kiosk id paired with a sync date and offset, plus error members.
 */
using System;

namespace SELDELOR.Genie.ApiClient.Models
{
    public class KioskSyncDateModel : ErrorBase
    {
        public int KioskId { get; set; }
        public DateTimeOffset SyncDate { get; set; }
    }
}
