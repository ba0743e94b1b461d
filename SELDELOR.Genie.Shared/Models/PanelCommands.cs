namespace SELDELOR.Genie.Shared.Models
{
    /// <summary>
    /// Physical ids of the kiosk panel's buttons, as the controller service sends them.
    /// </summary>
    public static class ButtonCommands
    {
        public const int CheckIn = 1;
        public const int CheckOut = 2;
        public const int PhoneBook = 3;
        public const int Albums = 4;
        public const int Info = 5;
        public const int Kill = 6;
        public const int Phone = 9;
    }

    /// <summary>
    /// The simulator's keypad commands, one for each panel button.
    /// </summary>
    public static class KeypadCommands
    {
        public const int CheckIn = 1;
        public const int CheckOut = 2;
        public const int PhoneBookButton = 3;
        public const int AlbumButton = 4;
        public const int InfoButton = 5;
        public const int CallPhone = 6;
        public const int TelephoneHandset = 9;
    }
}
