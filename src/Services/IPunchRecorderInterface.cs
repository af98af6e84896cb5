/*
 * Contract that sends a PunchRecord asynchronously and returns the outcome as a string.
 */
using EvriRex.Models.ApiObjects;
using System.Threading.Tasks;

namespace EvriRex.Services
{
    public interface IPunchRecorderInterface
    {
        Task<string> SendPunchRecordRequest(PunchRecord punchRecordInfo);
    }
}
