/*
 * SMTP settings built on ConfigDto credentials, without the schedule fields.
 */
using WE.Services.Contracts.Base;

namespace WE.Services.Contracts;

public sealed class SmtpConfigDto
    : ConfigDto
{
    public SmtpConfigDto()
    {
    }

    public SmtpConfigDto(Guid id, string? userName, byte[]? password, string endpoint, int? port, string? fromUser,
        bool? enableSsl, string? userHasChanged, DateTime dateOfChange)
        : base(id, userName, password, userHasChanged, dateOfChange)
    {
        From = fromUser;
        // endpoint becomes Host. A null port falls back to 25, and a null enableSsl falls back to
        // false.
        Host = endpoint;
        Port = port ?? 25;
        EnableSsl = enableSsl ?? false;
    }

    public string? From { get; set; }

    public string? Host { get; set; }

    public int Port { get; set; }

    public bool EnableSsl { get; set; }
}
