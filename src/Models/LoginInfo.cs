using SQLite;

namespace EvriRex.Models
{
    /// <summary>
    /// The licence login; EndDate and WorkersCount are stored encoded with the password.
    /// </summary>
    public class LoginInfo
    {
        [PrimaryKey]
        public string RegisterGuid { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string EndDate { get; set; }
        public string WorkersCount { get; set; }
        public string SessionToken { get; set; }
    }
}
