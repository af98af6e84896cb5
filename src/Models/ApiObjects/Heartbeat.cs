namespace EvriRex.Models.ApiObjects;
/// <summary>
/// Tells the punch-record server that this device is alive.
/// </summary>
public class Heartbeat
{
    public string RegisterGuid { get; set; }

    public string ClientAfm { get; set; }

    public DateTime AtDateTime { get; set; }
}
