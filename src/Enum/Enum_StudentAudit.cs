namespace BELDARIO.Exam.Enum
{
    /// <summary>Audit state of a registration or of a unit's registrations.</summary>
    public enum Enum_StudentAudit
    {
        Unaudited,
        None = Unaudited,
        ToAudit = Unaudited,
        Committed = Unaudited,
        Audited,
        Passed = Audited,
        审核通过 = Audited,
        AuditedNoPass,
        Error = AuditedNoPass
    }
}
