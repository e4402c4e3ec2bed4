using System.ComponentModel;

namespace AlvoLor.Domain.Enums;

/// <summary>
/// The purpose of a case; each description is the case type string that Lk sends in a case's Type.
/// </summary>
public enum PurposeEnum
{
    [Description("CableIndication")]
    CableIndication,

    [Description("Collaboration")]
    Collaboration,

    [Description("Emergency")]
    Emergency,

    [Description("Planning")]
    Planning,

    [Description("Project")]
    Project
}
