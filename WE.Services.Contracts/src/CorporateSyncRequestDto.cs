/*
 * Names a model to synchronize for a filial; FilialId is nullable, although the constructor always
 * supplies a value.
 */
using System;

namespace WE.Services.Contracts;

public class CorporateSyncRequestDto
{
    public Guid? FilialId { get; set; }
    public string ModelName { get; set; }
    public CorporateSyncRequestDto() { }

    public CorporateSyncRequestDto(Guid filialId, string modelName)
    {
        FilialId = filialId;
        ModelName = modelName;
    }
}
