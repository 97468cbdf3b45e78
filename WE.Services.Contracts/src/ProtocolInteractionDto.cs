/*
 * Immutable IProtocol implementation built through a primary constructor; each interface property
 * copies its matching argument once at construction, and as an IProtocol it can be passed to
 * IProtocolStorageInteractionService.SendProtocolAsync.
 */
using WE.Services.IProtocolStorageInteraction;

namespace WE.Services.Contracts;

/// <summary>
/// Протокол контроля, отправляемый в хранилище протоколов
/// </summary>
public sealed class ProtocolInteractionDto(Guid id, string fio, string login, string courseName, DateTime controlDate,
    DateTime? specStudyControlDate, int controlDuration, int rspControlType, double? mark, int evaluationSystem,
    string filialName, byte[] fileData, string extension) : IProtocol
{
    public Guid Id { get; } = id;
    public string Fio { get; } = fio;
    public string CourseName { get; } = courseName;
    public DateTime ControlDate { get; } = controlDate;
    public DateTime? SpecStudyControlDate { get; } = specStudyControlDate;
    public int ControlDuration { get; } = controlDuration;
    public int RspControlType { get; } = rspControlType;
    public double? Mark { get; } = mark;
    public int EvaluationSystem { get; } = evaluationSystem;
    public string FilialName { get; } = filialName;
    /// <summary>
    /// The array reference is kept as given, so later changes to the caller's array show through
    /// FileData.
    /// </summary>
    public byte[] FileData { get; } = fileData;
}
