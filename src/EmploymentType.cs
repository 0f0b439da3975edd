/// <summary>
/// Who does an occupant's work: nobody (runs by time), its employees, or any free worker.
/// </summary>
public enum EmploymentType : byte
{
    Automated,
    Employed,
    Contractor
}
