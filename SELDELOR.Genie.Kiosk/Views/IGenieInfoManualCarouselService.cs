namespace SELDELOR.Genie.Kiosk.Views
{
    /// <summary>
    /// The manual carousel view, handed to its view model when the view has loaded.
    /// </summary>
    public interface IGenieInfoManualCarouselService
    {
        /// <summary>
        /// Moves the carousel's selection to the next manual at once.
        /// </summary>
        void Rotate();
    }
}
