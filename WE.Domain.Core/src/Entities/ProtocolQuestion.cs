/*
 * Snapshots a question as it was put into a protocol theme. It holds the question type, source
 * document id, name and bookmark, an optional file, the hint flag and the weight. It also holds
 * the outcome fields Correct and Ball and the list of answer options.
 */
using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Interfaces;

namespace WE.Domain.Core.Entities;

/// <summary>
/// Вопрос протокола
/// </summary>
public sealed class ProtocolQuestion : BaseEntity, INumbered, INamed, IFile
{
    public Guid ProtocolThemeId
    {
        get;
        set;
    }

    public ProtocolTheme? ProtocolTheme
    {
        get;
        set;
    }

    public int? Num
    {
        get;
        set;
    }

    public string? Name
    {
        get;
        set;
    }

    public QuestionType QuestType
    {
        get;
        set;
    }
    public Guid? DocumentId
    {
        get;
        set;
    }
    public string? DocumentName
    {
        get;
        set;
    }
    public string? BookMark
    {
        get;
        set;
    }

    public byte[]? FileData
    {
        get;
        set;
    }
    public string? FileExtension
    {
        get;
        set;
    }
    public bool ShowHint
    {
        get;
        set;
    }
    public double Weight
    {
        get;
        set;
    }
    public int Correct
    {
        get;
        set;
    }
    public double Ball
    {
        get;
        set;
    }

    public ICollection<ProtocolAnswer> Answers
    {
        get;
        set;
    } = new List<ProtocolAnswer>();

    public ProtocolQuestion()
    {
        
    }

    /// <summary>
    /// fileData is stored without the emptiness check that ProgrammableOption applies, so an empty
    /// array is kept as the file.
    /// </summary>
    public ProtocolQuestion(Guid protocolThemeId, int? num, string? name, QuestionType questType, Guid? documentId, string? documentName, string? bookMark, byte[] fileData, string? fileExtension, bool showHint, double weight)
    {
        ProtocolThemeId = protocolThemeId;
        Num = num;
        Name = name;
        QuestType = questType;
        DocumentId = documentId;
        DocumentName = documentName;
        BookMark = bookMark;
        FileData = fileData;
        FileExtension = fileExtension;
        ShowHint = showHint;
        Weight = weight;
        // Correct is an int. A question built here starts at 2, while one made by the
        // parameterless constructor starts at 0, so code reading it must expect either. Ball is
        // left at 0.
        Correct = 2;
    }
}
