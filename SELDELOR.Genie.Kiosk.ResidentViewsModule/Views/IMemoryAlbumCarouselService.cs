namespace SELDELOR.Genie.Kiosk.ResidentViewsModule.Views
{
    /// <summary>
    /// The memory album carousel view, handed to its view model when the view has loaded.
    /// </summary>
    public interface IMemoryAlbumCarouselService
    {
        /// <summary>
        /// Moves the carousel's selection to the next album at once.
        /// </summary>
        void Rotate();
    }
}
