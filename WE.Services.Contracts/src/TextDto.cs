/*
 * Pairs an id with get-only text; the constructor stores its name argument as Text.
 */
using System;
using WE.Services.Contracts.Base;

namespace WE.Services.Contracts;

public sealed class TextDto : BaseDto
{
    public string Text { get; }

    public TextDto() { }

    public TextDto(Guid id, string name) : base(id)
    {
        Text = name;
    }
}
