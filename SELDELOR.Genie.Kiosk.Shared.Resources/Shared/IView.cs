namespace SELDELOR.Genie.Kiosk.Shared
{
    /// <summary>
    /// A view model that the view handlers find in a region and bring up to date with the newest
    /// display state.
    /// </summary>
    public interface IView
    {
        string Name { get; }

        bool Active { get; }

        void Activated();

        void ReActivate();

        void DeActivated();
    }
}
