namespace WE.Services.Contracts.Base;

/// <summary>
/// DTO-контейнер для объектов, которые имеют иерархию и значения по умолчанию
/// </summary>
public abstract class UnitDto : ReferenceBranchDto
{
    /// <summary>
    /// Внутренние
    /// </summary>
    public bool Internal { get; set; }
   
   
    public UnitDto()
    {
    }
    
    /// <summary>
    /// The @ prefix lets the keyword internal serve as a parameter name; its value sets Internal.
    /// </summary>
    public UnitDto(Guid id, 
                   int? num, 
                   string? name,
                   bool @internal,
                   Guid? filialId, 
                   string filialName, 
                   string userHasChanged,
                   DateTime dateOfChange) : base(id, num, name, filialId, filialName, userHasChanged, dateOfChange)
    {
       Internal = @internal;
    }
}
