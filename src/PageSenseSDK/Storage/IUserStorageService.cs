namespace PageSenseSDK.Storage
{
    /// <summary>
    /// Interface for user storage service that allow user to store user storage data.
    /// </summary>
    public interface IUserStorageService
    {
        /// <summary>
        /// Returns the stored data for this visitor as a string.
        /// </summary>
        string LookUp(string visitorId);

        /// <summary>
        /// Persists the given user storage record.
        /// </summary>
        void Save(UserStorage userProfile);
    }
}
