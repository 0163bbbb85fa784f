namespace Ralvavik.Belnetix.Views
{
    /// <summary>
    /// Marks a page that the page service can create and wire to its view model.
    /// </summary>
    public interface IXamarinView
    {
    }
}
