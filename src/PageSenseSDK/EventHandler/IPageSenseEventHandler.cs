namespace PageSenseSDK.EventHandler
{
    /// <summary>
    /// Interface of the SDK's event handlers.
    /// </summary>
    public interface IPageSenseEventHandler
    {
    }
}
