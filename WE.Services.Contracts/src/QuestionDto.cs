using WE.Domain.Core.Enums;
using WE.Services.Contracts.Base;
using WE.Common.Extensions;
using WE.Domain.Core.ValueObjects;

namespace WE.Services.Contracts;

/// <summary>
/// DTO-контейнер для представления вопроса
/// </summary>
public class QuestionDto : ReferenceBranchDto
{
    /// <summary>
    /// Тип вопроса
    /// </summary>
    public QuestionType QuestType { get; set; }

    /// <summary>
    /// Наименование типа вопроса
    /// </summary>
    public string QuestTypeName { get; }


    /// <summary>
    /// Закладка в томе ЕЗФП
    /// </summary>
    public string? BookMark { get; set; }
  
    /// <summary>
    /// Краткая подсказка типа выполнения теста
    /// </summary>
    public bool ShowHint { get; set; }


    /// <summary>
    /// Удельный вес вопроса
    /// </summary>
    public double Weight { get; set; }

    /// <summary>
    /// Идентификатор документа - источника вопроса
    /// </summary>
    public Guid? DocumentId { get; set; }
    
    /// <summary>
    /// Наименование документа источника
    /// </summary>
    public string? DocumentName { get; }

    /// <summary>
    /// Идентификатор раздела программы (тома ЕЗФП)
    /// </summary>
    public Guid? SectionId { get; }
    
    /// <summary>
    /// Наименование раздела
    /// </summary>
    public string? SectionName { get; }


    /// <summary>
    /// Идентификатор публикации - источника вопроса НППА
    /// </summary>
    public Guid? PublisherId { get; set; }

    /// <summary>
    /// Наименование публикации
    /// </summary>
    public string? PublisherName { get; }

    /// <summary>
    /// Бинарные данные файла (ответов к вопросу)
    /// </summary>
    public byte[]? FileData { get; set; }
    /// <summary>
    /// Расширение файла
    /// </summary>
    public string? Extension { get; set; }


    /// <summary>
    /// QuestTypeName, DocumentName, SectionId, SectionName, PublisherName and FilialName have no
    /// setters, so they stay null here; only the full constructor fills them.
    /// </summary>
    public QuestionDto()
    {
    }

    public QuestionDto(Guid id, 
                       int? num, 
                       string? name, 
                       QuestionType questType,
                       string? bookMark,
                       bool showHint,
                       double weight,
                       Guid? documentId,
                       string? documentName,
                       Guid? sectionId,
                       string? sectionName,
                       Guid? filialId, 
                       string filialName,
                       Guid? publisherId, 
                       string publisherName,
                       string? extension,
                       string userHasChanged, 
                       DateTime dateOfChange) : base(id, num, name, filialId, filialName, userHasChanged, dateOfChange)
    {
         QuestType = questType;
         // The type name is captured once from questType; assigning QuestType later does not
         // update QuestTypeName.
         QuestTypeName = questType.Description();
         BookMark = bookMark;
         ShowHint = showHint;
         Weight = weight;
         DocumentId = documentId;
         DocumentName = documentName;
         SectionId = sectionId;
         SectionName = sectionName;
         PublisherId = publisherId;
         PublisherName = publisherName;
         // FileData is not a constructor parameter; it stays null until assigned, even when
         // extension is set.
         Extension = extension;
    }
}    
