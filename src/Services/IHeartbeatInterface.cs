/*
 * Contract that sends a Heartbeat object asynchronously and returns the response as a string.
 */
using EvriRex.Models.ApiObjects;

namespace EvriRex.Services
{
    public interface IHeartbeatInterface
    {
        Task<string> SendHeartbeatRequest(Heartbeat heartbeat);
    }
}
