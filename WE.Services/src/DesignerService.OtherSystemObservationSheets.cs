/*
 * Answers the designer's read requests for one training option, for questions and for testing
 * regulations, and deletes a testing regulation while writing two log records. LoadTraining reads
 * several collections for one training option id and packs them into a single response. The
 * question and regulation list loaders choose an ordering from request.Sorting, using explicit
 * branches for a fixed set of property names. Regulation lists are then grouped by section module
 * and module filial into PairFilialLink entries, which are returned next to the flat list. The
 * delete path reads the record, snapshots it, removes it, adds both log records to the shared log
 * repository, and saves the regulation repository before the log repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using AutoMapper.Configuration;
using WE.Common.Core.Exceptions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Entities.DataSubEntities;
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces;
using WE.Domain.Interfaces.Repositories.AdministrativeResources;
using WE.Domain.Interfaces.Repositories.Logs;
using WE.Domain.Interfaces.Repositories.Localization;
using WE.Domain.Interfaces.Repositories.Structure;
using WE.Domain.Interfaces.Repositories.TestingResources;
using WE.Domain.Interfaces.Repositories.Users;
using WE.Services.Contracts.ApiRequestModels.Designer;
using WE.Services.Contracts.ApiResponseModels.Designer;
using WE.Services.Interfaces.Business;

namespace WE.Services
{
    internal sealed partial class DesignerService:IDesignerService
    {
		/// <summary>
		/// Collects everything tied to request.TrainingOptionId one step at a time. The link list
		/// is fetched synchronously and the option text is derived from it. Questions, split lines
		/// and jumps are then awaited one after another, so an exception from any query propagates
		/// and no response is built.
		/// </summary>
		public async Task<DsTrainingLoadResponse> LoadTraining(DsTrainingLoadRequest request)
		{
			//Запрашиваем все возможные связки тестирования с созданными для них документами.
			var linkList3 =
				_trainingSchemaDesignLinkDataRepository.GetLinkList(request.TrainingOptionId);

			// Option text is looked up from the link list, not from the option id, so this call
			// has to stay after GetLinkList and works on whatever list that call returned.
			var optionText = _trainingSchemaDesignLinkDataRepository.GetOptionTextByRef(linkList3);

			//Запрашиваем все вопросы прикрепленные к разделу тренажера.
			var questionList = await _questionRepository.GetAllByTrainingOption(request.TrainingOptionId);

			//Запрашиваем линии разветвлений.
			var splitList =
				await _splitLineRepository.GetSplitLineListByTrainingOptionId(request.TrainingOptionId);

			//Запрашиваем список джампов.
			var jumpList =
				await _jumpRepository.GetListByTrainingOption(request.TrainingOptionId);

			// The response is built positionally, so the argument order must keep matching the
			// DsTrainingLoadResponse constructor: links, option text, questions, split lines,
			// jumps.
			return new DsTrainingLoadResponse(linkList3, optionText, questionList, splitList, jumpList);
		}

		#region ObservationQuestions

		/// <summary>
		/// Загрузка списка вопросов.
		/// </summary>
		/// <param name="request"></param>
		/// <returns></returns>
		public async Task<QuestionListResponse> LoadQuestionList(QuestionListRequest request)
		{
			// Each branch of the switch below assigns this exactly once, and each branch ends with
			// ToList, so the response always carries an in-memory list rather than a pending
			// query.
			List<Question> list;
			// Only the property name is examined here. The three named cases sort ascending
			// whatever request.Sorting.SortType holds. Every other name, including an unknown or
			// null one, goes to the default branch, where the whole Sorting object is passed on.
			switch (request.Sorting.PropName)
			{
				// Orders by the name of the question's document section, reached through two
				// navigations, Document and then Section.
				case "section":
					// query and x are declared in this first case and share the switch's scope,
					// which is why the later cases assign them without var.
					var query = await _questionRepository.QueryTableAsync();
					var x = query.OrderBy(m => m.Document.Section.Name);
					// ToList runs the ordered query; LINQ ordering is deferred, so nothing is read
					// before this call.
					list = x.ToList();
					break;
				// "block" is ordered by the question's Filial name, so the name the client sends
				// differs from the property that is sorted.
				case "block":
					query = await _questionRepository.QueryTableAsync();
					x = query.OrderBy(m => m.Filial.Name);
					list = x.ToList();
					break;
				// Ascending by the UserHasChanged value stored on the question, whatever SortType
				// was requested.
				case "userHasChanged":
					query = await _questionRepository.QueryTableAsync();
					x = query.OrderBy(m => m.UserHasChanged);
					list = x.ToList();
					break;
				// This is the only branch that hands SortType onward, inside the Sorting object
				// passed to AutoSort.
				default:
					// QueryTableAsync is awaited first, AutoSort is applied to its result, and
					// ToList then materializes the sorted rows.
					list = (await _questionRepository.QueryTableAsync())
						.AutoSort(request.Sorting)
						.ToList();
					break;
			}

			// The list is returned as loaded, with no grouping, unlike the regulation loaders
			// below.
			return new QuestionListResponse { List = list };
		}

		#endregion

		#region ObservationSheets

		/// <summary>
		/// Заргузка требований тестирования.
		/// </summary>
		/// <param name="request"></param>
		/// <returns></returns>
		public async Task<TestingRegulationListResponse> LoadTestingRegulationList(TestingRegulationListRequest request)
		{
			// Exactly one case of the nested switches below assigns this; every other path throws,
			// so the grouping after the switch always has a list to work on.
			List<TestingRegulationListItem> list;
			// Direction is encoded in the switch value. When SortType is "d" the value becomes
			// null and falls to default, where the descending cases live. Any other SortType, null
			// included, picks an ascending case by PropName. Example: PropName "name" with
			// SortType "d" gives null, reaches default and orders by Name descending, while "name"
			// with SortType "a" hits case "name" and orders ascending.
			switch (request.Sorting.SortType == "d" ? null : request.Sorting.PropName)
			{
				// Each ascending case reads a fresh query, orders it by one key and projects it to
				// TestingRegulationListItem. The projection is the same in every case and only the
				// ordering line differs, so a field added to the item has to be added to all
				// eighteen projections.
				case "num":
					// The query is read again from the repository in every case instead of being
					// shared, so each branch builds its own independent ordered projection.
					var query = _testingRegulationRepository.QueryTable();
					// Num is the key here. A change to this key should be mirrored in the
					// descending "num" case below.
					var x = query.OrderBy(m => m.Num);
					// Filial and both sections are rebuilt as new objects holding only the listed
					// fields: Id, Code and Name for Filial, and Id, Code, Name, Type, Postfix and
					// ModuleId for each section. ProgramsCount is computed from the Programs
					// collection, while ExtProgramsCount is copied from the stored field.
					list = x.Select(m => new TestingRegulationListItem
					{
						Id = m.Id,
						Num = m.Num,
						Name = m.Name,
						TestTime = m.TestTime,
						NextTesting = m.NextTesting,
						Internal = m.Internal,
						EvaluationType = m.EvaluationType,
						ProgramsCount = m.Programs.Count(),
						ExtProgramsCount = m.ExtProgramsCount,
						OcFilialId = m.OcFilialId,
						OcFilial = new Filial
						{
							Id = m.Filial.Id,
							Code = m.Filial.Code,
							Name = m.Filial.Name
						},
						HdSectionId = m.HdSectionId,
						HdSection = new QmSectionContainer
						{
							Id = m.HdSection.Id,
							Code = m.HdSection.Code,
							Name = m.HdSection.Name,
							Type = m.HdSection.Type,
							Postfix = m.HdSection.Postfix,
							ModuleId = m.HdSection.ModuleId
						},
						ScSectionId = m.ScSectionId,
						ScSection = new QmSectionContainer
						{
							Id = m.ScSection.Id,
							Code = m.ScSection.Code,
							Name = m.ScSection.Name,
							Type = m.ScSection.Type,
							Postfix = m.ScSection.Postfix,
							ModuleId = m.ScSection.ModuleId
						},
						UserHasChanged = m.UserHasChanged,
						DateOfChange = m.DateOfChange
					}).ToList();
					break;
				// Ascending by Name, with the same projection as "num".
				case "name":
					query = _testingRegulationRepository.QueryTable();
					x = query.OrderBy(m => m.Name);
					list = x.Select(m => new TestingRegulationListItem
					{
						Id = m.Id,
						Num = m.Num,
						Name = m.Name,
						TestTime = m.TestTime,
						NextTesting = m.NextTesting,
						Internal = m.Internal,
						EvaluationType = m.EvaluationType,
						ProgramsCount = m.Programs.Count(),
						ExtProgramsCount = m.ExtProgramsCount,
						OcFilialId = m.OcFilialId,
						OcFilial = new Filial
						{
							Id = m.Filial.Id,
							Code = m.Filial.Code,
							Name = m.Filial.Name
						},
						HdSectionId = m.HdSectionId,
						HdSection = new QmSectionContainer
						{
							Id = m.HdSection.Id,
							Code = m.HdSection.Code,
							Name = m.HdSection.Name,
							Type = m.HdSection.Type,
							Postfix = m.HdSection.Postfix,
							ModuleId = m.HdSection.ModuleId
						},
						ScSectionId = m.ScSectionId,
						ScSection = new QmSectionContainer
						{
							Id = m.ScSection.Id,
							Code = m.ScSection.Code,
							Name = m.ScSection.Name,
							Type = m.ScSection.Type,
							Postfix = m.ScSection.Postfix,
							ModuleId = m.ScSection.ModuleId
						},
						UserHasChanged = m.UserHasChanged,
						DateOfChange = m.DateOfChange
					}).ToList();
					break;
				// Ascending by TestTime. The item keeps TestTime unchanged, so the displayed order
				// follows that property's own comparison.
				case "testTime":
					query = _testingRegulationRepository.QueryTable();
					x = query.OrderBy(m => m.TestTime);
					list = x.Select(m => new TestingRegulationListItem
					{
						Id = m.Id,
						Num = m.Num,
						Name = m.Name,
						TestTime = m.TestTime,
						NextTesting = m.NextTesting,
						Internal = m.Internal,
						EvaluationType = m.EvaluationType,
						ProgramsCount = m.Programs.Count(),
						ExtProgramsCount = m.ExtProgramsCount,
						OcFilialId = m.OcFilialId,
						OcFilial = new Filial
						{
							Id = m.Filial.Id,
							Code = m.Filial.Code,
							Name = m.Filial.Name
						},
						HdSectionId = m.HdSectionId,
						HdSection = new QmSectionContainer
						{
							Id = m.HdSection.Id,
							Code = m.HdSection.Code,
							Name = m.HdSection.Name,
							Type = m.HdSection.Type,
							Postfix = m.HdSection.Postfix,
							ModuleId = m.HdSection.ModuleId
						},
						ScSectionId = m.ScSectionId,
						ScSection = new QmSectionContainer
						{
							Id = m.ScSection.Id,
							Code = m.ScSection.Code,
							Name = m.ScSection.Name,
							Type = m.ScSection.Type,
							Postfix = m.ScSection.Postfix,
							ModuleId = m.ScSection.ModuleId
						},
						UserHasChanged = m.UserHasChanged,
						DateOfChange = m.DateOfChange
					}).ToList();
					break;
				// Ascending by NextTesting, copied into the item unchanged.
				case "nextTesting":
					query = _testingRegulationRepository.QueryTable();
					x = query.OrderBy(m => m.NextTesting);
					list = x.Select(m => new TestingRegulationListItem
					{
						Id = m.Id,
						Num = m.Num,
						Name = m.Name,
						TestTime = m.TestTime,
						NextTesting = m.NextTesting,
						Internal = m.Internal,
						EvaluationType = m.EvaluationType,
						ProgramsCount = m.Programs.Count(),
						ExtProgramsCount = m.ExtProgramsCount,
						OcFilialId = m.OcFilialId,
						OcFilial = new Filial
						{
							Id = m.Filial.Id,
							Code = m.Filial.Code,
							Name = m.Filial.Name
						},
						HdSectionId = m.HdSectionId,
						HdSection = new QmSectionContainer
						{
							Id = m.HdSection.Id,
							Code = m.HdSection.Code,
							Name = m.HdSection.Name,
							Type = m.HdSection.Type,
							Postfix = m.HdSection.Postfix,
							ModuleId = m.HdSection.ModuleId
						},
						ScSectionId = m.ScSectionId,
						ScSection = new QmSectionContainer
						{
							Id = m.ScSection.Id,
							Code = m.ScSection.Code,
							Name = m.ScSection.Name,
							Type = m.ScSection.Type,
							Postfix = m.ScSection.Postfix,
							ModuleId = m.ScSection.ModuleId
						},
						UserHasChanged = m.UserHasChanged,
						DateOfChange = m.DateOfChange
					}).ToList();
					break;
				// Ascending by the Internal value, which the item also carries unchanged.
				case "internal":
					query = _testingRegulationRepository.QueryTable();
					x = query.OrderBy(m => m.Internal);
					list = x.Select(m => new TestingRegulationListItem
					{
						Id = m.Id,
						Num = m.Num,
						Name = m.Name,
						TestTime = m.TestTime,
						NextTesting = m.NextTesting,
						Internal = m.Internal,
						EvaluationType = m.EvaluationType,
						ProgramsCount = m.Programs.Count(),
						ExtProgramsCount = m.ExtProgramsCount,
						OcFilialId = m.OcFilialId,
						OcFilial = new Filial
						{
							Id = m.Filial.Id,
							Code = m.Filial.Code,
							Name = m.Filial.Name
						},
						HdSectionId = m.HdSectionId,
						HdSection = new QmSectionContainer
						{
							Id = m.HdSection.Id,
							Code = m.HdSection.Code,
							Name = m.HdSection.Name,
							Type = m.HdSection.Type,
							Postfix = m.HdSection.Postfix,
							ModuleId = m.HdSection.ModuleId
						},
						ScSectionId = m.ScSectionId,
						ScSection = new QmSectionContainer
						{
							Id = m.ScSection.Id,
							Code = m.ScSection.Code,
							Name = m.ScSection.Name,
							Type = m.ScSection.Type,
							Postfix = m.ScSection.Postfix,
							ModuleId = m.ScSection.ModuleId
						},
						UserHasChanged = m.UserHasChanged,
						DateOfChange = m.DateOfChange
					}).ToList();
					break;
				// Ascending by EvaluationType, with the same projection as the other cases.
				case "evaluationType":
					query = _testingRegulationRepository.QueryTable();
					x = query.OrderBy(m => m.EvaluationType);
					list = x.Select(m => new TestingRegulationListItem
					{
						Id = m.Id,
						Num = m.Num,
						Name = m.Name,
						TestTime = m.TestTime,
						NextTesting = m.NextTesting,
						Internal = m.Internal,
						EvaluationType = m.EvaluationType,
						ProgramsCount = m.Programs.Count(),
						ExtProgramsCount = m.ExtProgramsCount,
						OcFilialId = m.OcFilialId,
						OcFilial = new Filial
						{
							Id = m.Filial.Id,
							Code = m.Filial.Code,
							Name = m.Filial.Name
						},
						HdSectionId = m.HdSectionId,
						HdSection = new QmSectionContainer
						{
							Id = m.HdSection.Id,
							Code = m.HdSection.Code,
							Name = m.HdSection.Name,
							Type = m.HdSection.Type,
							Postfix = m.HdSection.Postfix,
							ModuleId = m.HdSection.ModuleId
						},
						ScSectionId = m.ScSectionId,
						ScSection = new QmSectionContainer
						{
							Id = m.ScSection.Id,
							Code = m.ScSection.Code,
							Name = m.ScSection.Name,
							Type = m.ScSection.Type,
							Postfix = m.ScSection.Postfix,
							ModuleId = m.ScSection.ModuleId
						},
						UserHasChanged = m.UserHasChanged,
						DateOfChange = m.DateOfChange
					}).ToList();
					break;
				// Sorts by the same Programs.Count() expression that fills ProgramsCount, so the
				// order matches the counts shown. For example, counts 3, 0, 5 come out as 0, 3, 5.
				case "programsCount":
					query = _testingRegulationRepository.QueryTable();
					x = query.OrderBy(m => m.Programs.Count());
					list = x.Select(m => new TestingRegulationListItem
					{
						Id = m.Id,
						Num = m.Num,
						Name = m.Name,
						TestTime = m.TestTime,
						NextTesting = m.NextTesting,
						Internal = m.Internal,
						EvaluationType = m.EvaluationType,
						ProgramsCount = m.Programs.Count(),
						ExtProgramsCount = m.ExtProgramsCount,
						OcFilialId = m.OcFilialId,
						OcFilial = new Filial
						{
							Id = m.Filial.Id,
							Code = m.Filial.Code,
							Name = m.Filial.Name
						},
						HdSectionId = m.HdSectionId,
						HdSection = new QmSectionContainer
						{
							Id = m.HdSection.Id,
							Code = m.HdSection.Code,
							Name = m.HdSection.Name,
							Type = m.HdSection.Type,
							Postfix = m.HdSection.Postfix,
							ModuleId = m.HdSection.ModuleId
						},
						ScSectionId = m.ScSectionId,
						ScSection = new QmSectionContainer
						{
							Id = m.ScSection.Id,
							Code = m.ScSection.Code,
							Name = m.ScSection.Name,
							Type = m.ScSection.Type,
							Postfix = m.ScSection.Postfix,
							ModuleId = m.ScSection.ModuleId
						},
						UserHasChanged = m.UserHasChanged,
						DateOfChange = m.DateOfChange
					}).ToList();
					break;
				// "filial" orders by m.Filial.Name, the same Filial that supplies OcFilial in the
				// item, not by OcFilialId.
				case "filial":
					query = _testingRegulationRepository.QueryTable();
					x = query.OrderBy(m => m.Filial.Name);
					list = x.Select(m => new TestingRegulationListItem
					{
						Id = m.Id,
						Num = m.Num,
						Name = m.Name,
						TestTime = m.TestTime,
						NextTesting = m.NextTesting,
						Internal = m.Internal,
						EvaluationType = m.EvaluationType,
						ProgramsCount = m.Programs.Count(),
						ExtProgramsCount = m.ExtProgramsCount,
						OcFilialId = m.OcFilialId,
						OcFilial = new Filial
						{
							Id = m.Filial.Id,
							Code = m.Filial.Code,
							Name = m.Filial.Name
						},
						HdSectionId = m.HdSectionId,
						HdSection = new QmSectionContainer
						{
							Id = m.HdSection.Id,
							Code = m.HdSection.Code,
							Name = m.HdSection.Name,
							Type = m.HdSection.Type,
							Postfix = m.HdSection.Postfix,
							ModuleId = m.HdSection.ModuleId
						},
						ScSectionId = m.ScSectionId,
						ScSection = new QmSectionContainer
						{
							Id = m.ScSection.Id,
							Code = m.ScSection.Code,
							Name = m.ScSection.Name,
							Type = m.ScSection.Type,
							Postfix = m.ScSection.Postfix,
							ModuleId = m.ScSection.ModuleId
						},
						UserHasChanged = m.UserHasChanged,
						DateOfChange = m.DateOfChange
					}).ToList();
					break;
				// Ascending by UserHasChanged as stored on the regulation.
				case "userHasChanged":
					query = _testingRegulationRepository.QueryTable();
					x = query.OrderBy(m => m.UserHasChanged);
					list = x.Select(m => new TestingRegulationListItem
					{
						Id = m.Id,
						Num = m.Num,
						Name = m.Name,
						TestTime = m.TestTime,
						NextTesting = m.NextTesting,
						Internal = m.Internal,
						EvaluationType = m.EvaluationType,
						ProgramsCount = m.Programs.Count(),
						ExtProgramsCount = m.ExtProgramsCount,
						OcFilialId = m.OcFilialId,
						OcFilial = new Filial
						{
							Id = m.Filial.Id,
							Code = m.Filial.Code,
							Name = m.Filial.Name
						},
						HdSectionId = m.HdSectionId,
						HdSection = new QmSectionContainer
						{
							Id = m.HdSection.Id,
							Code = m.HdSection.Code,
							Name = m.HdSection.Name,
							Type = m.HdSection.Type,
							Postfix = m.HdSection.Postfix,
							ModuleId = m.HdSection.ModuleId
						},
						ScSectionId = m.ScSectionId,
						ScSection = new QmSectionContainer
						{
							Id = m.ScSection.Id,
							Code = m.ScSection.Code,
							Name = m.ScSection.Name,
							Type = m.ScSection.Type,
							Postfix = m.ScSection.Postfix,
							ModuleId = m.ScSection.ModuleId
						},
						UserHasChanged = m.UserHasChanged,
						DateOfChange = m.DateOfChange
					}).ToList();
					break;
				// Ascending by DateOfChange, the last of the ascending cases; the descending cases
				// below use the same names in the same order.
				case "dateOfChange":
					query = _testingRegulationRepository.QueryTable();
					x = query.OrderBy(m => m.DateOfChange);
					list = x.Select(m => new TestingRegulationListItem
					{
						Id = m.Id,
						Num = m.Num,
						Name = m.Name,
						TestTime = m.TestTime,
						NextTesting = m.NextTesting,
						Internal = m.Internal,
						EvaluationType = m.EvaluationType,
						ProgramsCount = m.Programs.Count(),
						ExtProgramsCount = m.ExtProgramsCount,
						OcFilialId = m.OcFilialId,
						OcFilial = new Filial
						{
							Id = m.Filial.Id,
							Code = m.Filial.Code,
							Name = m.Filial.Name
						},
						HdSectionId = m.HdSectionId,
						HdSection = new QmSectionContainer
						{
							Id = m.HdSection.Id,
							Code = m.HdSection.Code,
							Name = m.HdSection.Name,
							Type = m.HdSection.Type,
							Postfix = m.HdSection.Postfix,
							ModuleId = m.HdSection.ModuleId
						},
						ScSectionId = m.ScSectionId,
						ScSection = new QmSectionContainer
						{
							Id = m.ScSection.Id,
							Code = m.ScSection.Code,
							Name = m.ScSection.Name,
							Type = m.ScSection.Type,
							Postfix = m.ScSection.Postfix,
							ModuleId = m.ScSection.ModuleId
						},
						UserHasChanged = m.UserHasChanged,
						DateOfChange = m.DateOfChange
					}).ToList();
					break;
				// Reached in two ways: SortType is "d", which forced the switch value to null, or
				// PropName matched no ascending case. Example: PropName "foo" with SortType "a"
				// comes here and throws the sort-type exception below, while "foo" with "d"
				// reaches the inner switch and throws the property exception.
				default:
					// Only "d" is accepted as a descending marker; any other SortType that arrives
					// here means the property name was not recognised.
					if (request.Sorting.SortType == "d")
					{
						// The inner switch mirrors the ascending case labels one to one, replacing
						// OrderBy with OrderByDescending. A property added above needs a matching
						// case here, or descending requests for it throw.
						switch (request.Sorting.PropName)
						{
							// Highest Num first, with the same projection as the ascending branch.
							case "num":
								query = _testingRegulationRepository.QueryTable();
								x = query.OrderByDescending(m => m.Num);
								list = x.Select(m => new TestingRegulationListItem
								{
									Id = m.Id,
									Num = m.Num,
									Name = m.Name,
									TestTime = m.TestTime,
									NextTesting = m.NextTesting,
									Internal = m.Internal,
									EvaluationType = m.EvaluationType,
									ProgramsCount = m.Programs.Count(),
									ExtProgramsCount = m.ExtProgramsCount,
									OcFilialId = m.OcFilialId,
									OcFilial = new Filial
									{
										Id = m.Filial.Id,
										Code = m.Filial.Code,
										Name = m.Filial.Name
									},
									HdSectionId = m.HdSectionId,
									HdSection = new QmSectionContainer
									{
										Id = m.HdSection.Id,
										Code = m.HdSection.Code,
										Name = m.HdSection.Name,
										Type = m.HdSection.Type,
										Postfix = m.HdSection.Postfix,
										ModuleId = m.HdSection.ModuleId
									},
									ScSectionId = m.ScSectionId,
									ScSection = new QmSectionContainer
									{
										Id = m.ScSection.Id,
										Code = m.ScSection.Code,
										Name = m.ScSection.Name,
										Type = m.ScSection.Type,
										Postfix = m.ScSection.Postfix,
										ModuleId = m.ScSection.ModuleId
									},
									UserHasChanged = m.UserHasChanged,
									DateOfChange = m.DateOfChange
								}).ToList();
								break;
							// Name descending.
							case "name":
								query = _testingRegulationRepository.QueryTable();
								x = query.OrderByDescending(m => m.Name);
								list = x.Select(m => new TestingRegulationListItem
								{
									Id = m.Id,
									Num = m.Num,
									Name = m.Name,
									TestTime = m.TestTime,
									NextTesting = m.NextTesting,
									Internal = m.Internal,
									EvaluationType = m.EvaluationType,
									ProgramsCount = m.Programs.Count(),
									ExtProgramsCount = m.ExtProgramsCount,
									OcFilialId = m.OcFilialId,
									OcFilial = new Filial
									{
										Id = m.Filial.Id,
										Code = m.Filial.Code,
										Name = m.Filial.Name
									},
									HdSectionId = m.HdSectionId,
									HdSection = new QmSectionContainer
									{
										Id = m.HdSection.Id,
										Code = m.HdSection.Code,
										Name = m.HdSection.Name,
										Type = m.HdSection.Type,
										Postfix = m.HdSection.Postfix,
										ModuleId = m.HdSection.ModuleId
									},
									ScSectionId = m.ScSectionId,
									ScSection = new QmSectionContainer
									{
										Id = m.ScSection.Id,
										Code = m.ScSection.Code,
										Name = m.ScSection.Name,
										Type = m.ScSection.Type,
										Postfix = m.ScSection.Postfix,
										ModuleId = m.ScSection.ModuleId
									},
									UserHasChanged = m.UserHasChanged,
									DateOfChange = m.DateOfChange
								}).ToList();
								break;
							// TestTime descending, so the largest value comes first.
							case "testTime":
								query = _testingRegulationRepository.QueryTable();
								x = query.OrderByDescending(m => m.TestTime);
								list = x.Select(m => new TestingRegulationListItem
								{
									Id = m.Id,
									Num = m.Num,
									Name = m.Name,
									TestTime = m.TestTime,
									NextTesting = m.NextTesting,
									Internal = m.Internal,
									EvaluationType = m.EvaluationType,
									ProgramsCount = m.Programs.Count(),
									ExtProgramsCount = m.ExtProgramsCount,
									OcFilialId = m.OcFilialId,
									OcFilial = new Filial
									{
										Id = m.Filial.Id,
										Code = m.Filial.Code,
										Name = m.Filial.Name
									},
									HdSectionId = m.HdSectionId,
									HdSection = new QmSectionContainer
									{
										Id = m.HdSection.Id,
										Code = m.HdSection.Code,
										Name = m.HdSection.Name,
										Type = m.HdSection.Type,
										Postfix = m.HdSection.Postfix,
										ModuleId = m.HdSection.ModuleId
									},
									ScSectionId = m.ScSectionId,
									ScSection = new QmSectionContainer
									{
										Id = m.ScSection.Id,
										Code = m.ScSection.Code,
										Name = m.ScSection.Name,
										Type = m.ScSection.Type,
										Postfix = m.ScSection.Postfix,
										ModuleId = m.ScSection.ModuleId
									},
									UserHasChanged = m.UserHasChanged,
									DateOfChange = m.DateOfChange
								}).ToList();
								break;
							// NextTesting descending, so the largest value comes first.
							case "nextTesting":
								query = _testingRegulationRepository.QueryTable();
								x = query.OrderByDescending(m => m.NextTesting);
								list = x.Select(m => new TestingRegulationListItem
								{
									Id = m.Id,
									Num = m.Num,
									Name = m.Name,
									TestTime = m.TestTime,
									NextTesting = m.NextTesting,
									Internal = m.Internal,
									EvaluationType = m.EvaluationType,
									ProgramsCount = m.Programs.Count(),
									ExtProgramsCount = m.ExtProgramsCount,
									OcFilialId = m.OcFilialId,
									OcFilial = new Filial
									{
										Id = m.Filial.Id,
										Code = m.Filial.Code,
										Name = m.Filial.Name
									},
									HdSectionId = m.HdSectionId,
									HdSection = new QmSectionContainer
									{
										Id = m.HdSection.Id,
										Code = m.HdSection.Code,
										Name = m.HdSection.Name,
										Type = m.HdSection.Type,
										Postfix = m.HdSection.Postfix,
										ModuleId = m.HdSection.ModuleId
									},
									ScSectionId = m.ScSectionId,
									ScSection = new QmSectionContainer
									{
										Id = m.ScSection.Id,
										Code = m.ScSection.Code,
										Name = m.ScSection.Name,
										Type = m.ScSection.Type,
										Postfix = m.ScSection.Postfix,
										ModuleId = m.ScSection.ModuleId
									},
									UserHasChanged = m.UserHasChanged,
									DateOfChange = m.DateOfChange
								}).ToList();
								break;
							// Internal descending; the key is the same as in the ascending
							// "internal" case.
							case "internal":
								query = _testingRegulationRepository.QueryTable();
								x = query.OrderByDescending(m => m.Internal);
								list = x.Select(m => new TestingRegulationListItem
								{
									Id = m.Id,
									Num = m.Num,
									Name = m.Name,
									TestTime = m.TestTime,
									NextTesting = m.NextTesting,
									Internal = m.Internal,
									EvaluationType = m.EvaluationType,
									ProgramsCount = m.Programs.Count(),
									ExtProgramsCount = m.ExtProgramsCount,
									OcFilialId = m.OcFilialId,
									OcFilial = new Filial
									{
										Id = m.Filial.Id,
										Code = m.Filial.Code,
										Name = m.Filial.Name
									},
									HdSectionId = m.HdSectionId,
									HdSection = new QmSectionContainer
									{
										Id = m.HdSection.Id,
										Code = m.HdSection.Code,
										Name = m.HdSection.Name,
										Type = m.HdSection.Type,
										Postfix = m.HdSection.Postfix,
										ModuleId = m.HdSection.ModuleId
									},
									ScSectionId = m.ScSectionId,
									ScSection = new QmSectionContainer
									{
										Id = m.ScSection.Id,
										Code = m.ScSection.Code,
										Name = m.ScSection.Name,
										Type = m.ScSection.Type,
										Postfix = m.ScSection.Postfix,
										ModuleId = m.ScSection.ModuleId
									},
									UserHasChanged = m.UserHasChanged,
									DateOfChange = m.DateOfChange
								}).ToList();
								break;
							// EvaluationType descending.
							case "evaluationType":
								query = _testingRegulationRepository.QueryTable();
								x = query.OrderByDescending(m => m.EvaluationType);
								list = x.Select(m => new TestingRegulationListItem
								{
									Id = m.Id,
									Num = m.Num,
									Name = m.Name,
									TestTime = m.TestTime,
									NextTesting = m.NextTesting,
									Internal = m.Internal,
									EvaluationType = m.EvaluationType,
									ProgramsCount = m.Programs.Count(),
									ExtProgramsCount = m.ExtProgramsCount,
									OcFilialId = m.OcFilialId,
									OcFilial = new Filial
									{
										Id = m.Filial.Id,
										Code = m.Filial.Code,
										Name = m.Filial.Name
									},
									HdSectionId = m.HdSectionId,
									HdSection = new QmSectionContainer
									{
										Id = m.HdSection.Id,
										Code = m.HdSection.Code,
										Name = m.HdSection.Name,
										Type = m.HdSection.Type,
										Postfix = m.HdSection.Postfix,
										ModuleId = m.HdSection.ModuleId
									},
									ScSectionId = m.ScSectionId,
									ScSection = new QmSectionContainer
									{
										Id = m.ScSection.Id,
										Code = m.ScSection.Code,
										Name = m.ScSection.Name,
										Type = m.ScSection.Type,
										Postfix = m.ScSection.Postfix,
										ModuleId = m.ScSection.ModuleId
									},
									UserHasChanged = m.UserHasChanged,
									DateOfChange = m.DateOfChange
								}).ToList();
								break;
							case "programsCount":
								query = _testingRegulationRepository.QueryTable();
								// Descending by the same Programs.Count() expression, so counts 3,
								// 0, 5 come out as 5, 3, 0.
								x = query.OrderByDescending(m => m.Programs.Count());
								list = x.Select(m => new TestingRegulationListItem
								{
									Id = m.Id,
									Num = m.Num,
									Name = m.Name,
									TestTime = m.TestTime,
									NextTesting = m.NextTesting,
									Internal = m.Internal,
									EvaluationType = m.EvaluationType,
									ProgramsCount = m.Programs.Count(),
									ExtProgramsCount = m.ExtProgramsCount,
									OcFilialId = m.OcFilialId,
									OcFilial = new Filial
									{
										Id = m.Filial.Id,
										Code = m.Filial.Code,
										Name = m.Filial.Name
									},
									HdSectionId = m.HdSectionId,
									HdSection = new QmSectionContainer
									{
										Id = m.HdSection.Id,
										Code = m.HdSection.Code,
										Name = m.HdSection.Name,
										Type = m.HdSection.Type,
										Postfix = m.HdSection.Postfix,
										ModuleId = m.HdSection.ModuleId
									},
									ScSectionId = m.ScSectionId,
									ScSection = new QmSectionContainer
									{
										Id = m.ScSection.Id,
										Code = m.ScSection.Code,
										Name = m.ScSection.Name,
										Type = m.ScSection.Type,
										Postfix = m.ScSection.Postfix,
										ModuleId = m.ScSection.ModuleId
									},
									UserHasChanged = m.UserHasChanged,
									DateOfChange = m.DateOfChange
								}).ToList();
								break;
							// Filial name descending, again ordering by Filial.Name and not by
							// OcFilialId.
							case "filial":
								query = _testingRegulationRepository.QueryTable();
								x = query.OrderByDescending(m => m.Filial.Name);
								list = x.Select(m => new TestingRegulationListItem
								{
									Id = m.Id,
									Num = m.Num,
									Name = m.Name,
									TestTime = m.TestTime,
									NextTesting = m.NextTesting,
									Internal = m.Internal,
									EvaluationType = m.EvaluationType,
									ProgramsCount = m.Programs.Count(),
									ExtProgramsCount = m.ExtProgramsCount,
									OcFilialId = m.OcFilialId,
									OcFilial = new Filial
									{
										Id = m.Filial.Id,
										Code = m.Filial.Code,
										Name = m.Filial.Name
									},
									HdSectionId = m.HdSectionId,
									HdSection = new QmSectionContainer
									{
										Id = m.HdSection.Id,
										Code = m.HdSection.Code,
										Name = m.HdSection.Name,
										Type = m.HdSection.Type,
										Postfix = m.HdSection.Postfix,
										ModuleId = m.HdSection.ModuleId
									},
									ScSectionId = m.ScSectionId,
									ScSection = new QmSectionContainer
									{
										Id = m.ScSection.Id,
										Code = m.ScSection.Code,
										Name = m.ScSection.Name,
										Type = m.ScSection.Type,
										Postfix = m.ScSection.Postfix,
										ModuleId = m.ScSection.ModuleId
									},
									UserHasChanged = m.UserHasChanged,
									DateOfChange = m.DateOfChange
								}).ToList();
								break;
							// UserHasChanged descending.
							case "userHasChanged":
								query = _testingRegulationRepository.QueryTable();
								x = query.OrderByDescending(m => m.UserHasChanged);
								list = x.Select(m => new TestingRegulationListItem
								{
									Id = m.Id,
									Num = m.Num,
									Name = m.Name,
									TestTime = m.TestTime,
									NextTesting = m.NextTesting,
									Internal = m.Internal,
									EvaluationType = m.EvaluationType,
									ProgramsCount = m.Programs.Count(),
									ExtProgramsCount = m.ExtProgramsCount,
									OcFilialId = m.OcFilialId,
									OcFilial = new Filial
									{
										Id = m.Filial.Id,
										Code = m.Filial.Code,
										Name = m.Filial.Name
									},
									HdSectionId = m.HdSectionId,
									HdSection = new QmSectionContainer
									{
										Id = m.HdSection.Id,
										Code = m.HdSection.Code,
										Name = m.HdSection.Name,
										Type = m.HdSection.Type,
										Postfix = m.HdSection.Postfix,
										ModuleId = m.HdSection.ModuleId
									},
									ScSectionId = m.ScSectionId,
									ScSection = new QmSectionContainer
									{
										Id = m.ScSection.Id,
										Code = m.ScSection.Code,
										Name = m.ScSection.Name,
										Type = m.ScSection.Type,
										Postfix = m.ScSection.Postfix,
										ModuleId = m.ScSection.ModuleId
									},
									UserHasChanged = m.UserHasChanged,
									DateOfChange = m.DateOfChange
								}).ToList();
								break;
							// DateOfChange descending, so the largest value comes first.
							case "dateOfChange":
								query = _testingRegulationRepository.QueryTable();
								x = query.OrderByDescending(m => m.DateOfChange);
								list = x.Select(m => new TestingRegulationListItem
								{
									Id = m.Id,
									Num = m.Num,
									Name = m.Name,
									TestTime = m.TestTime,
									NextTesting = m.NextTesting,
									Internal = m.Internal,
									EvaluationType = m.EvaluationType,
									ProgramsCount = m.Programs.Count(),
									ExtProgramsCount = m.ExtProgramsCount,
									OcFilialId = m.OcFilialId,
									OcFilial = new Filial
									{
										Id = m.Filial.Id,
										Code = m.Filial.Code,
										Name = m.Filial.Name
									},
									HdSectionId = m.HdSectionId,
									HdSection = new QmSectionContainer
									{
										Id = m.HdSection.Id,
										Code = m.HdSection.Code,
										Name = m.HdSection.Name,
										Type = m.HdSection.Type,
										Postfix = m.HdSection.Postfix,
										ModuleId = m.HdSection.ModuleId
									},
									ScSectionId = m.ScSectionId,
									ScSection = new QmSectionContainer
									{
										Id = m.ScSection.Id,
										Code = m.ScSection.Code,
										Name = m.ScSection.Name,
										Type = m.ScSection.Type,
										Postfix = m.ScSection.Postfix,
										ModuleId = m.ScSection.ModuleId
									},
									UserHasChanged = m.UserHasChanged,
									DateOfChange = m.DateOfChange
								}).ToList();
								break;
							default:
								// A descending request for a name that has no case throws
								// LogicalException carrying that PropName, so the caller gets
								// neither a list nor a grouping.
								throw new LogicalException($"Не поддерживаемое свойства сортировки: {request.Sorting.PropName}");
						}
					}
					else
					{
						// Reached only when SortType is not "d" and PropName matched no ascending
						// case, a null PropName included; the exception text carries SortType.
						throw new LogicalException($"Не поддерживаемый тип сорторовки: {request.Sorting.SortType}");
					}

					// Only reached after a descending case has assigned list, because both failure
					// paths above throw.
					break;
			}

			//Требования сгруппированные по модулю и его филиалу
			var regulationLinks = (from itemLink in list.Where(m => m.HdSection != null)
								   let modId = itemLink.HdSection.ModuleId
								   let filialId = itemLink.ModuleFilial?.Id ?? (Guid?)null
								   group itemLink by new { moduleId = modId, moduleFilialId = filialId }
				into grp
								   select new PairFilialLink
								   {
									   // Items with a null HdSection stay in List but join no
									   // group. The rest are grouped by the pair of
									   // HdSection.ModuleId and ModuleFilial's Id; a missing
									   // ModuleFilial gives a null id, which forms its own key,
									   // and anonymous-type keys compare by value. For example,
									   // items (A, null), (A, null) and (B, F1) give two entries:
									   // (A, null) with two links and (B, F1) with one. Groups
									   // appear in the order their keys first occur in the sorted
									   // list.
									   ModuleId = grp.Key.moduleId,
									   ModuleFilialId = grp.Key.moduleFilialId,
									   Links = grp.ToList()
								   }).ToList();
			// Both the sorted flat list and its grouping are returned; the groups take their items
			// from that same list.
			return new TestingRegulationListResponse
			{
				List = list,
				RegulationLinkFils = regulationLinks
			};
		}

		/// <summary>
		/// Удаления требования тестирования для смены типа.
		/// </summary>
		/// <param name="request"></param>
		/// <returns></returns>
		public async Task<BaseDeleteByEntityResponse> DeleteTestingRegulationForChangeType(BaseDeleteByEntityRequest request)
		{
			//Определяем существующую запись.
			var existEntity = await _testingRegulationRepository.GetByIdAsync(request.Id) ??
							  throw new LogicalException($"Требование тестирования отсутствует на сервере, id: {request.Id}");
			//Данные записи для логирования.
			var logData = (TestingRegulation)existEntity.Clone();
			//Лог пользователя
			var userLog = _mapper.Map<UserLog>(request.LogInfo);
			//Куда записываем лог.
			var logDbContext = _logRepository;
			// The lookup above throws LogicalException for an unknown id, so a missing record is
			// neither logged nor removed. logData is cloned before any removal call, so the Log
			// keeps the record's values as loaded. The user log mapped from request.LogInfo is
			// added here, before the removals, to the same repository that later receives the Log
			// entry.
			logDbContext.Add(userLog);

			// RemoveTimesForChangeTypeAsync is called on the entity before RemoveAsync, and both
			// run before the operator lookup and before either save.
			await _testingRegulationRepository.RemoveTimesForChangeTypeAsync(existEntity);
			await _testingRegulationRepository.RemoveAsync(existEntity);

			//Формируем лог.
			var @operator = await _operatorRepository.GetByIdAsync(request.LogInfo.OperatorId, true);
			// The entry is stamped with local time from DateTime.Now. Its message uses the
			// FullName of the operator found by request.LogInfo.OperatorId, and Data holds the
			// clone rather than the removed entity.
			var log = new Log
			{
				DateTime = DateTime.Now,
				LogTypeId = 6,
				Message = $"Удаление требования тестирования для смены типа: {@operator.FullName}",
				Data = logData
			};
			// Added to the same repository as the user log, so the single log save below writes
			// both records together.
			logDbContext.Add(log);

			//Выполняем запрос.
			await _testingRegulationRepository.SaveAsync();
			// Saves run in order: the regulation repository first, then the log repository. If the
			// first save throws, the await propagates and this method never saves the log entries.
			await logDbContext.SaveAsync();
			// The response echoes request.Id instead of reading anything from the removed entity.
			return new BaseDeleteByEntityResponse(request.Id);
		}

		/// <summary>
		/// Заргузка требований тестирования.
		/// </summary>
		/// <param name="request"></param>
		/// <returns></returns>
		public async Task<TestingRegulationListResponse> LoadTestingRegulationListByTestingResource(TestingRegulationListByTestingResourceRequest request)
		{
			// Loading and sorting are left to the repository, which receives both web paths and
			// the Sorting object; this method only adds the grouping.
			var list =await _testingRegulationRepository.GetOnlyTestingObservationSheetList(request.RelativeWebPath, request.AbsoluteWebPath, request.Sorting);
			//Требования сгруппированные по модулю и его филиалу
			var regulationLinks = (from itemLink in list
								   group itemLink by new { moduleId = itemLink.HdSection.ModuleId, moduleFilialId = itemLink.ModuleFilial?.Id }
				into grp
								   select new PairFilialLink
								   {
									   // There is no HdSection filter here, unlike the grouping in
									   // LoadTestingRegulationList, so every returned item needs a
									   // non-null HdSection for the key selector to run. The key
									   // pairs HdSection.ModuleId with ModuleFilial's Id, null
									   // when ModuleFilial is missing, and equal pairs share one
									   // PairFilialLink.
									   ModuleId = grp.Key.moduleId,
									   ModuleFilialId = grp.Key.moduleFilialId,
									   Links = grp.ToList()
								   }).ToList();

			// The response has the same shape as in LoadTestingRegulationList, so callers can
			// handle both results the same way.
			return new TestingRegulationListResponse
			{
				List = list,
				RegulationLinkFils = regulationLinks
			};
		}

		#endregion

	}
}
