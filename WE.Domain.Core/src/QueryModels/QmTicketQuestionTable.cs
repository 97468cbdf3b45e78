/*
 * Extends the question model with the question's position in a ticket and its answer count.
 */
using WE.Domain.Core.Enums;

namespace WE.Domain.Core.QueryModels;

public sealed class QmTicketQuestionTable : QmQuestion
{
	public readonly int? NumInTicket;
	public readonly int AnswerCount;

	/// <summary>
	/// Apart from these two values, every argument goes to the base question constructor unchanged.
	/// numInTicket is kept apart from num.
	/// </summary>
	public QmTicketQuestionTable(Guid id, int? numInTicket, int? num, string name, QuestionType questType, string bookMark, bool showHint, double weight,
		Guid? documentId, string documentName, Guid? sectionId, string sectionName, Guid? filialId, string filialName, Guid? publisherId, string publisherName, string extension,
		string userHasChanged, DateTime dateOfChange, int answerCount) : 
		base(id, num, name, questType, bookMark, showHint, weight, documentId, documentName, sectionId, sectionName,
			filialId, filialName, publisherId, publisherName, extension, userHasChanged, dateOfChange)
	
	{
		NumInTicket = numInTicket;
		AnswerCount = answerCount;
	}
}
