namespace eduReader.ViewModels
{
    /// <summary>
    /// The options page's binding context; the page binds nothing to it.
    /// </summary>
    class OptionsPageViewModel
    {
    }
}
