namespace BELDARIO.Exam.Enum
{
    /// <summary>State of an office's submission and of the centre's audit of it.</summary>
    public enum Enum_SubmitState
    {
        UnSubmit,
        submit,
        Auditing = submit,
        pass,
        Accepted = pass,
        Submit = pass,
        refuse
    }
}
