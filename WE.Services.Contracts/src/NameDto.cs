/*
 * Pairs an id from BaseDto with a name that can be set.
 */
using System;
using WE.Services.Contracts.Base;

namespace WE.Services.Contracts;

public sealed class NameDto : BaseDto
{
    public string Name { get; set; }

    public NameDto() { }

    public NameDto(Guid id, string name) : base(id) {
        Name = name;
    }
}
