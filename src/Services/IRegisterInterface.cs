/*
 * Asynchronous contract for registration and account operations, each returning its result as a
 * string.
 */
using EvriRex.Models;
using System.Threading.Tasks;

namespace EvriRex.Services
{
    public interface IRegisterInterface
    {
        Task<string> SendRegisterRequest(SendRegisteryRequstObject registerInfo);
        Task<string> LogIn(string Afm, string username, string password64String);
        Task<string> LogOut(string Afm, string username, string password64String);
        Task<string> ResetPassword(string RegisterGuid, string username, string newPassword);
        /// <summary>
        /// The calls from here down identify a registration by its RegisterGuid string rather than
        /// by AFM and credentials.
        /// </summary>
        Task<string> DeleteRegisterRequest(string RegisterGuid);
        Task<string> IsLogOut(string RegisterGuid);
        Task<string> GetAccountingConnectionValue(string afm, string RequestGuid);
    }
}
