namespace SELDELOR.Genie.Shared.Models
{
    /// <summary>
    /// Resident activity types; the Hub's activity id is the value plus one.
    /// </summary>
    public enum ActivityType
    {
        Activation,
        Deactivation
    }
}
