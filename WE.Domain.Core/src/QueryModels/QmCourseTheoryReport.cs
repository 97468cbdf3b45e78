/*
 * Builds a nested report tree: a course holds modules, a module holds documents, and a document
 * holds questions. Each node is a nested class keyed by the base Id. The course, module and
 * document types each have a full constructor and a shorter one. The shorter one sets only
 * identifying data and leaves the other fields null or zero.
 */
using WE.Domain.Core.QueryModels.Base;

namespace WE.Domain.Core.QueryModels;

public sealed class QmCourseTheoryReport : QmBase
{
	public readonly int? Num;
	public readonly string Name;
	public readonly Guid? FilialId;
	public readonly string DepartmentName;
	public readonly IReadOnlyList<QmModule> Modules;

	public QmCourseTheoryReport(Guid id, int? num, string name, Guid? filialId, string departmentName, IReadOnlyList<QmModule> modules) : base(id)
	{
		Num = num;
		Name = name;
		FilialId = filialId;
		DepartmentName = departmentName;
		Modules = modules;
	}

	/// <summary>
	/// The short form leaves Num, Name and DepartmentName null.
	/// </summary>
	public QmCourseTheoryReport(Guid id, Guid? filialId, IReadOnlyList<QmModule> modules) : base(id)
	{
		FilialId = filialId;
		Modules = modules;
	}

	/// <summary>
	/// Inside this class, this name refers to the nested type, not to the namespace-level module
	/// model.
	/// </summary>
	public sealed class QmModule : QmBase
	{
		public readonly int? Num;
		public readonly string Name;
		public readonly IReadOnlyList<QmDocument> Documents;

		public QmModule(Guid id, int? num, string name, IReadOnlyList<QmDocument> documents) : base(id)
		{
			Num = num;
			Name = name;
			Documents = documents;
		}

		/// <summary>
		/// Leaves Num null.
		/// </summary>
		public QmModule(Guid id, string name, IReadOnlyList<QmDocument> documents) : base(id)
		{
			Name = name;
			Documents = documents;
		}
	}

	public sealed class QmDocument : QmBase
	{
		public readonly int? Num;
		public readonly string Name;
		public readonly string Grp;
		/// <summary>
		/// Only the two-argument constructor sets this; the full one leaves it null.
		/// </summary>
		public readonly Guid? SectionId;
		public readonly int QuestionsInTest;
		public readonly IReadOnlyList<QmQuestion> Questions;

		public QmDocument(Guid id, int? num, string name, string grp, int questionsInTest, IReadOnlyList<QmQuestion> questions) : base(id)
		{
			Num = num;
			Name = name;
			Grp = grp;
			QuestionsInTest = questionsInTest;
			Questions = questions;
		}

		/// <summary>
		/// Sets only the id and section. Num, Name, Grp and Questions stay null, and
		/// QuestionsInTest stays 0.
		/// </summary>
		public QmDocument(Guid id, Guid? sectionId) : base(id)
		{
			SectionId = sectionId;
		}
	}

	public sealed class QmQuestion : QmBase
	{
		public readonly int? Num;
		public readonly string Name;
		public readonly int Include;

		public QmQuestion(Guid id, int? num, string name, int include): base(id)
		{
			Num = num;
			Name = name;
			Include = include;
		}
	}
}
