/*
 * Extends a question row with its position in a ticket and a get-only answer count.
 */
using System;
using WE.Domain.Core.Enums;

namespace WE.Services.Contracts;

public sealed class TicketQuestionTableDto : QuestionDto
{
    public int? NumInTicket { get; set; }
    public int AnswerCount { get; }

    public TicketQuestionTableDto() : base()
	{ }

    /// <summary>
    /// Every argument except numInTicket and answerCount goes to QuestionDto in the same order.
    /// NumInTicket is separate from the question's own Num.
    /// </summary>
    public TicketQuestionTableDto(Guid id, int? numInTicket, int? num, string name, QuestionType questType,
        string bookMark, bool showHint, double weight,
        Guid? documentId, string documentName, Guid? sectionId, string sectionName, 
        Guid? filialId, string filialName, Guid? publisherId, string publisherName, string extension,
        string userHasChanged, DateTime dateOfChange, int answerCount)
        : base(id, num, name, questType, bookMark, showHint, weight, documentId, documentName, sectionId, sectionName,
            filialId, filialName, publisherId, publisherName, extension, userHasChanged, dateOfChange)
    {
        NumInTicket = numInTicket;
        AnswerCount = answerCount;
    }
}
