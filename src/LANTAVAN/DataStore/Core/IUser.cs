namespace LANTAVAN.DataStore.Core
{
    /// <summary>
    /// A player's stored data.
    /// </summary>
    public interface IUser
    {
    }
}
