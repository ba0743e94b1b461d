/*
 * Holds three string properties, Key, Text and Style, with no logic.
 */
using SELDELOR.Genie.Kiosk.ViewModels;
using SELDELOR.Genie.MessageQueuing;
using SELDELOR.Genie.Shared.Models;

namespace SELDELOR.Genie.Kiosk
{
    public class KioskExpression
    {
        public string Key { get; set; }
        public string Text { get; set; }
        public string Style { get; set; }
    }
}
