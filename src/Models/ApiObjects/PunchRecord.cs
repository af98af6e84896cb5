/*
 * A plain data holder: every property is publicly settable, nothing is validated, and the class
 * has no behaviour of its own.
 */
using System;

namespace EvriRex.Models.ApiObjects;
public class PunchRecord
{
    public DateTime AtDateTime { get; set; }

    public string RegisterGuid { get; set; }

    public string ClientAfm { get; set; }

    public int BranchId { get; set; }


    public string EmployeeName { get; set; }

    public string EmployeeAfm { get; set; }

    public int ActionType { get; set; }

    public string ErganiProtocal { get; set; }


    public int ReasonForLate { get; set; }

    /// <summary>
    /// This is false on a new instance until some caller sets it.
    /// </summary>
    public bool IsSuccessfulySentToErgani { get; set; }
}
