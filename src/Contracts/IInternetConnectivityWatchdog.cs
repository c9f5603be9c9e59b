namespace Component.Contracts
{
    using System.Threading.Tasks;

    /// <summary>
    /// Supplied by the host: tells HttpManager whether the machine is online before a request is
    /// built.
    /// </summary>
    public interface IInternetConnectivityWatchdog
    {
        Task<bool> IsInternetConnected();
    }
}
