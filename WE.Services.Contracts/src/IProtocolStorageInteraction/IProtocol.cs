/*
 * Read-only view of a control protocol sent to the protocol store; FileData carries the protocol
 * file bytes next to its descriptive fields.
 */
namespace WE.Services.IProtocolStorageInteraction;

/// <summary>
/// Протокол контроля, передаваемый в хранилище протоколов
/// </summary>
public interface IProtocol
{
    Guid Id { get; }
    string Fio { get; }
    string CourseName { get; }
    DateTime ControlDate { get; }
    DateTime? SpecStudyControlDate { get; }
    int ControlDuration { get; }
    int RspControlType { get; }
    double? Mark { get; }
    int EvaluationSystem { get; }
    string FilialName { get; }
    byte[] FileData { get; }
}
