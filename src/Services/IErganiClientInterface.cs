using EvriRex.Models;
using EvriRex.Models.ErganiObjects;
using System;
using System.Threading.Tasks;

namespace EvriRex.Services
{
    /// <summary>
    /// Client for the labour registry; every call is asynchronous and returns its result as a
    /// string.
    /// </summary>
    public interface IErganiClientInterface
    {
        /// <summary>
        /// Gets/sends the Login attempt and requests/receives a new token
        /// </summary>
        /// <returns>the new token</returns>
        Task<string> Login();
        /// <summary>
        /// Gets/sends the Renew request and requests/receives a new token
        /// </summary>
        /// <returns>the new token</returns>
        Task<string> Refresh();
        /// <summary>
        /// Sends a request to Ergani to post the documents provided by the parameter.
        /// </summary>
        /// <param name="cards">The document duly provided by the client of this interface</param>
        /// <param name="RecordId">A Guid provided by the client for ergani to identify its own registered transaction</param>
        Task<string> PostDocument(PostDocument cards, string RegisteredGuid, string RecordId);
    }
}
