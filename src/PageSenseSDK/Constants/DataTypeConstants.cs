namespace PageSenseSDK.Constants
{
    /// <summary>
    /// Data type constants of the SDK; UrlFactory imports it and uses none yet.
    /// </summary>
    public class DataTypeConstants
    {
    }
}
