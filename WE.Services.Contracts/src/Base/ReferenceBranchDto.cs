namespace WE.Services.Contracts.Base;

/// <summary>
/// DTO-контейнер сущности, которая относится к филиальной структуре
/// </summary>
public abstract class ReferenceBranchDto : ReferenceDto
{
    /// <summary>
    /// Филиал
    /// </summary>
    public Guid? FilialId { get; set; }

    /// <summary>
    /// Наименование филиала
    /// </summary>
    public string? FilialName { get; }
    

    /// <summary>
    /// FilialName has no setter, so after this constructor it stays null; only the full constructor
    /// fills it.
    /// </summary>
    public ReferenceBranchDto()
    {
    }

    public ReferenceBranchDto(Guid id, 
                        int? num, 
                        string? name, 
                        Guid? filialId, 
                        string? filialName, 
                        string userHasChanged, 
                        DateTime dateOfChange) : base(id, num,  name, userHasChanged, dateOfChange)
    {
        FilialId = filialId;
        FilialName = filialName;
    }
}
