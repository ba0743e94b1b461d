/*
 * A kiosk's state from the shared models, plus ErrorBase's error members.
 */
using SELDELOR.Genie.Shared.Models;

namespace SELDELOR.Genie.ApiClient.Models
{
    public class StartupInfoModel : ErrorBase
    {
        public KioskState Kiosk { get; set; }
    }
}
