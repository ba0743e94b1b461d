/*
 * A modified flag and the modified resident ids, plus ErrorBase's error members.
 */
using System.Collections.Generic;

namespace SELDELOR.Genie.ApiClient.Models
{
    public class KioskStatus : ErrorBase
    {
        public bool IsModified { get; set; }
        public IEnumerable<int> ModifiedResidentIds { get; set; }
    }
}
