using SQLite;

namespace EvriRex.Models
{
    /// <summary>
    /// A registration request as stored on the device.
    /// </summary>
    public class RegisterInfo : SendRegisteryRequstObject
    {
        [Ignore]
        public string ConfirmPassword { get; set; }
        public DateTime AtDateTime { get; set; }
    }
}
