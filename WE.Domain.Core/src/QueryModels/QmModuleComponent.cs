/*
 * Describes a component attached to a module: a group label, items per test, total item count and
 * an optional question update time. The six constructors chain together. The shortest forms send
 * nulls, false and a default date to the unit base. The longer forms then add the component id and
 * the update time on top.
 */
using WE.Domain.Core.QueryModels.Base;

namespace WE.Domain.Core.QueryModels;

public class QmModuleComponent : QmUnit
{
	public readonly Guid ComponentId;
	public readonly string Grp;
	public readonly int ItemsInTest;
	public readonly int TotalItemCount;
	/// <summary>
	/// Set only by the constructors that take questionsOnUpdating; the others leave it null.
	/// </summary>
	public readonly DateTime? QuestionsOnUpdating;

	public QmModuleComponent(Guid id, Guid componentId, int? num, string name, bool @internal, Guid? filialId, string filialName,
		string grp, int itemsInTest, int totalItemCount, DateTime? questionsOnUpdating, string userHasChanged, DateTime dateOfChange) : 
		base(id, num, name, @internal, filialId, filialName, userHasChanged, dateOfChange)
	{
		Grp = grp;
		ComponentId = componentId;
		ItemsInTest = itemsInTest;
		TotalItemCount = totalItemCount;
		QuestionsOnUpdating = questionsOnUpdating;
	}

	public QmModuleComponent(Guid id, Guid componentId, int? num, string name, bool @internal, Guid? filialId, string filialName,
		string grp, int itemsInTest, int totalItemCount, string userHasChanged, DateTime dateOfChange) :
		base(id, num, name, @internal, filialId, filialName, userHasChanged, dateOfChange)
	{
		Grp = grp;
		ComponentId = componentId;
		ItemsInTest = itemsInTest;
		TotalItemCount = totalItemCount;
	}

	/// <summary>
	/// Chains through the component-id form and then the four-argument form, so the unit fields
	/// stay empty.
	/// </summary>
	public QmModuleComponent(Guid id, Guid componentId, string grp, int itemsInTest, 
		int totalItemCount, DateTime? questionsOnUpdating) : this(id, componentId, grp, itemsInTest, totalItemCount)
	{
		QuestionsOnUpdating = questionsOnUpdating;
	}

	public QmModuleComponent(Guid id, Guid componentId, string grp, int itemsInTest, int totalItemCount) : 
		this(id, grp, itemsInTest, totalItemCount)
	{
		ComponentId = componentId;
	}

	/// <summary>
	/// Gives the base a null number, name, filial and audit user, false for internal and
	/// default(DateTime). ComponentId stays Guid.Empty.
	/// </summary>
	public QmModuleComponent(Guid id, string grp, int itemsInTest, int totalItemCount) : base(id, null, null, false, null, null, null, default)
	{
		TotalItemCount = totalItemCount;
		Grp = grp;
		ItemsInTest = itemsInTest;
	}

	public QmModuleComponent(Guid id, string grp, int itemsInTest, int totalItemCount, DateTime? questionsOnUpdating) : 
		this(id, grp, itemsInTest, totalItemCount)
	{
		QuestionsOnUpdating = questionsOnUpdating;
	}
}
