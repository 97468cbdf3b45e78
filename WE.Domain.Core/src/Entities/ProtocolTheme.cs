/*
 * Holds one theme of a knowledge-check protocol: its number, name and component type, its penalty
 * and score limits, and the questions, trainer actions, programmable tasks and sequence items
 * recorded under it. The three constructors form a chain, each adding fields to the one before. A
 * theme built with the shortest constructor therefore keeps AllowablePenalty, MaximumScore and
 * OptionOriginId null. StartTestingDate stays null until SetStartTestingDate is called.
 */
using System;
using System.Collections.Generic;
using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Interfaces;

namespace WE.Domain.Core.Entities;

/// <summary>
/// Тема в протоколе проверки знаний
/// </summary>
public sealed class ProtocolTheme : BaseEntity, INumbered, INamed
{
    public Guid ProtocolId { get; set; }

    public Protocol Protocol { get; set; }

    public int? Num { get; set; }

    public string Name { get; set; }

    public ComponentType ComponentType { get; set; }

    public Guid? OptionOriginId { get; set; }

    public double? AllowablePenalty { get; set; }

    public double? MaximumScore { get; set; }

    /// <summary>
    /// Child collections start empty rather than null, so code can add to them on a newly built
    /// theme before any are loaded.
    /// </summary>
    public ICollection<ProtocolQuestion> Questions { get; set; } = new List<ProtocolQuestion>();
    
    public ICollection<ProtocolTraining> Trainings { get; set; } = new List<ProtocolTraining>();
        
    public ICollection<ProtocolProgrammableTask> ProgrammableTasks { get; set; } = new List<ProtocolProgrammableTask>();

    public ICollection<ProtocolSequenceItem> SequenceItems { get; set; } = new List<ProtocolSequenceItem>();

    /// <summary>
    /// Дата начала теста
    /// </summary>
    public DateTime? StartTestingDate { get; set; }
    
    /// <summary>
    /// Cумма ошибочных тестов
    /// </summary>
    public double? Mark { get; set; }

    public ProtocolTheme()
    {
    }

    public ProtocolTheme(Guid protocolId, int? num, string name, ComponentType componentType)
    {
        ProtocolId = protocolId;
        Num = num;
        Name = name;
        ComponentType = componentType;
    }

    /// <summary>
    /// The nullable penalty is set from a non-nullable argument, so a theme built this way has a
    /// penalty value at construction, even if it is 0.
    /// </summary>
    public ProtocolTheme(Guid protocolId, int? num, string name, ComponentType componentType, double allowablePenalty, Guid? optionOriginId)
        : this(protocolId, num, name, componentType)
    {
        AllowablePenalty = allowablePenalty;
        OptionOriginId = optionOriginId;
    }

    public ProtocolTheme(Guid protocolId, int? num, string name, ComponentType componentType, double allowablePenalty, double maximumScore, Guid? optionOriginId)
        : this(protocolId, num, name, componentType, allowablePenalty, optionOriginId)
    {
        MaximumScore = maximumScore;
    }

    /// <summary>
    /// Stamps the current UTC time. A second call overwrites the first, so each call resets the
    /// start date.
    /// </summary>
    public void SetStartTestingDate()
    {
        StartTestingDate = DateTime.UtcNow;
    }
}
