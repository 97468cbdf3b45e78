/*
 * Holds the edition string, which can be set directly or through the constructor.
 */
namespace WE.Services.Contracts;

public sealed class AssemblyConfigDto
{
    public string Edition { get; set; }

    public AssemblyConfigDto() { }

    public AssemblyConfigDto(string edition)
    {
        Edition = edition;
    }
}
