/*
 * Plain data stored and sent as it stands. RequestGuid is the SQLite primary key, so RegisterInfo
 * rows, which inherit it, are keyed by it as well.
 */
using SQLite;

namespace EvriRex.Models
{
    /// <summary>
    /// What a registration request sends to the registration server.
    /// </summary>
    public class SendRegisteryRequstObject
    {
        [PrimaryKey]
        public string RequestGuid { get; set; }
        public string NickName { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string E_InvoiceId { get; set; }
        public int WorkerNumbers { get; set; }
        public int Period { get; set; }
        public int BranchId { get; set; }
        public string VatNumber { get; set; }
    }
}
