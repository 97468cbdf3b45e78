/*
 * Creates a protocol theme for a testing course and serves one page of a theme's questions for a
 * table view. CreateTestingTheme loads the course, its regulation and the source protocol. It
 * starts two lookups without awaiting them and maps the protocol into a theme DTO filled from the
 * request. It then awaits the lookups, decides the practical test count flag and serialises course
 * module relations into the theme's JSON data. Finally it passes the theme, default checklist
 * components and the common result question template to SaveChangesAsync. GetProtocolQuestionTable
 * filters questions by theme, counts them, applies an optional sort, reads all rows or one page,
 * and maps them twice while loading attachments per row.
 */
using AutoMapper;
using System.Linq.Expressions;
using System.Net.Mail;
using WE.Common;
using WE.Common.Extensions;
using WE.Domain.Core;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Persistence;
using WE.Services.Contracts;
using WE.Services.Contracts.Params;
using WE.Services.ICorporateReferenceInteraction.Interface;
using WE.Services.Interfaces.Business;
using WE.Services.IProtocolStorageInteraction.Interface;

namespace WE.Services
{
    internal sealed partial class TestingService : ITestingService
    {
        public async Task<EntityResponseDto<ProtocolThemeDto>> CreateTestingTheme(TestingDataDto testSelectionDetail, string currentUserLogin)
        {
            #region Load Data

            // The course comes first because its TestingRegulationId and ModuleCourseId drive
            // every later lookup.
            var testingCourse = await _protocolMarkPersistenceService.GetAsync<QmCourseTable>(testSelectionDetail.TestingCourseId);

            // The regulation supplies the id for the module data lookup and the document id of the
            // common result question template.
            var testingRegulation = await _testingConfigPersistenceService.GetRequiredAsync(testingCourse.TestingRegulationId);

            var protocol = await _protocolMarkPersistenceService.GetAsync<Protocol>(testSelectionDetail.ProtocolId);


            // The task is stored here and awaited later, so it can run while the theme is mapped
            // and the creator's full name is resolved.
            var determinedPracticalTestCountTask = GetDeterminedPracticalTestCountAsync(testingRegulation, testingCourse, currentUserLogin);

            var modulesDataTask = GetModulesDataAsync(testingRegulation.Id);

            #endregion

            #region Create Theme

            ProtocolThemeDto? theme = null;
            {
                theme = _mapper.Map<ProtocolThemeDto>(protocol);
                var creationDate = DateTime.Now;
                theme.CreationDate = theme.CreationDate ?? creationDate;

                theme.DocumentNumber = testSelectionDetail.DocumentNumber;
                theme.StartDate = testSelectionDetail.StartDate;
                theme.EndDate = testSelectionDetail.EndDate;
                theme.CourseUser = testSelectionDetail.CourseUser;
                // The time zone always comes from StaticData, not from the request.
                theme.TimeZone = StaticData.DefaultTimeZone;

                theme.TestingId = testingCourse.Id;
                theme.TestingName = testingCourse.Name;


                theme.CreatedByUserLogin = currentUserLogin;
                // The creator's login and resolved full name are stamped on the theme, and
                // CreationDate is then set to the timestamp taken above.
                theme.CreatedByUserFullName = await GetUserFullNameAsync(currentUserLogin);
                theme.CreationDate = creationDate;
            }
            #endregion

            #region Load Modules Data
            // moduleComponentRelations is not used in the JSON below; it is handed to
            // SaveChangesAsync at the end.
            var (courseConfig, modules, moduleComponentRelations) = await modulesDataTask;

            {
                // Comparing with true means only a true result sets PracticalTestCountDetermined;
                // a false or null result leaves the flag as mapped and the list empty.
                var practicalTestCountDetermined = await determinedPracticalTestCountTask;

                var componentTypes = new List<KeyValuePair<string, ComponentType>>();
                if (practicalTestCountDetermined == true)
                {
                    theme.PracticalTestCountDetermined = true;
                    componentTypes.Add(KeyValuePair.Create(nameof(QmModule.CaseCountForStudent), ComponentType.CaseCount));
                    componentTypes.Add(KeyValuePair.Create(nameof(QmModule.MinimalCountOfCase), ComponentType.CaseCount));
                }

                // Module configuration is marked as required only for the EveryTime requirement
                // type.
                theme.ModuleConfigRequired = courseConfig.ModuleConfigRequirementType == ModuleConfigRequirementType.EveryTime;

                HumanReadableTheoryPart[]? theoryRelations = null;
                HumanReadableOtherPart[]? otherModuleRelations = null;
                // With null or empty modules, both relation arrays stay null and are still passed
                // to CommonTestingDataDto.
                if (modules?.Any() == true)
                {
                    // Relations are narrowed to the course's module course and to the module ids
                    // returned by GetModulesDataAsync.
                    var query = _moduleComponentRelationsPersistenceService.ApplyQueryModification(new ModuleComponentRelationsIndexParam { ModuleCourseId = testingCourse.ModuleCourseId, ModuleIds = modules.Select(o => o.ModuleId).ToArray() });
                    // Module, ModuleComponent and its ComponentType are eagerly loaded because the
                    // projections below read them in memory after ToArrayAsync.
                    var allRelations = await query.Include(o => o.Module).Include(o => o.ModuleComponent).ThenInclude(o => o.ComponentType).ToArrayAsync();

                    // Only relations whose module has type Course feed the theory and other parts.
                    var courseRelations = allRelations.Where(o => o.Module.Type == ModuleType.Course).ToArray();

                    // Each theory component becomes one part holding its hour cost, course section
                    // and component type internal name.
                    theoryRelations = courseRelations?.Where(o => o.ModuleComponent.Type == ModuleComponentType.Theory)
                                                      .Select(o => new HumanReadableTheoryPart
                                                      {
                                                          LectureHour = o.TheoryTimeCost,
                                                          CourseSectionId = o.CourseSectionId,
                                                          ComponentType = o.ModuleComponent.ComponentType.InternalName
                                                      })
                                                      .ToArray();
                    otherModuleRelations = courseRelations?.Where(o => o.ModuleComponent.Type == ModuleComponentType.Other)
                                                           .Select(o =>
                                                           {
                                                               var type = o.ModuleComponent.ComponentType.InternalName;
                                                               // The component type's internal name picks the
                                                               // QmModule property holding its count. For example,
                                                               // a Lab component reads LabCount. An unrecognised
                                                               // type throws NotSupportedException, which aborts
                                                               // the whole creation before anything is saved.
                                                               var specCountName = type == StaticData.ModuleComponentType.Seminar ? nameof(QmModule.SeminarCount)
                                                                                 : type == StaticData.ModuleComponentType.Lab ? nameof(QmModule.LabCount)
                                                                                 : type == StaticData.ModuleComponentType.Srs ? nameof(QmModule.SrsCount)
                                                                                 : type == StaticData.ModuleComponentType.Test ? nameof(QmModule.TestCount)
                                                                                 : type == StaticData.ModuleComponentType.CreditTest ? nameof(QmModule.CreditTestCount)
                                                                                 : type == StaticData.ModuleComponentType.ExamTest ? nameof(QmModule.ExamTestCount)
                                                                                 : throw new NotSupportedException($"Компонент {o.ModuleComponent} не имеет свойства количества. Внутреннее имя типа {type}.");

                                                               // SpecCount reads the chosen property by reflection
                                                               // on the module's runtime type. A boxed int is
                                                               // unpacked, while null or any other value type
                                                               // throws NotSupportedException with the component
                                                               // and type in the message.
                                                               return new HumanReadableOtherPart
                                                               {
                                                                   ModuleId = o.ModuleId,
                                                                   ModuleName = o.Module.Name,
                                                                   AttestationType = o.Module.AttestationType.ToLocalizedString(),
                                                                   ComponentType = type,
                                                                   CourseSectionId = o.CourseSectionId,
                                                                   SpecCount = o.Module.GetType().GetProperty(specCountName)!.GetValue(o.Module) switch
                                                                   {
                                                                       int specCount => specCount,
                                                                       null => throw new NotSupportedException($"Компонент {o.ModuleComponent} не имеет свойства количества. Внутреннее имя типа {type}."),
                                                                       var value => throw new NotSupportedException($"Компонент {o.ModuleComponent} не имеет свойства количества. Внутреннее имя типа {type}. Значение: {value}")
                                                                   },
                                                               };
                                                           })
                                                           .ToArray();
                }

                // The service's _moduleCourseConfigs field is combined with this course's config
                // and the two relation arrays.
                var commonTestingData = new CommonTestingDataDto(_moduleCourseConfigs, courseConfig, theoryRelations, otherModuleRelations);

                // The combined data is stored on the theme as a JSON string rather than as
                // separate columns.
                theme.JsonData = await commonTestingData.ToJsonAsync();
            }
            #endregion

            #region Create Protocol Components

            // Default components are the shared entries flagged IsDefault with protocol type
            // Checklist, all loaded into one array.
            var defaultComponents = await _protocolMarkPersistenceService.Raw.GetSharedAsync().Where(o => o.IsDefault == true && o.ProtocolType == ProtocolType.Checklist).ToArrayAsync();

            string? commonResultQuestionTemplateDocumentId = null;
            SeekedQuestionTemplateDto? commonResultQuestionTemplateDto = null;
            {
                // The template is loaded from protocol storage by the regulation's document id.
                // Its DocumentId and its mapped DTO are then both passed on.
                var commonResultQuestionTemplate = await _protocolStorageService.LoadCommonResultQuestionTemplateAsync(testingRegulation.CommonResultQuestionTemplateDocumentId);

                commonResultQuestionTemplateDocumentId = commonResultQuestionTemplate.DocumentId;

                commonResultQuestionTemplateDto = _mapper.Map<SeekedQuestionTemplateDto>(commonResultQuestionTemplate);
            }

            // All collected data goes to SaveChangesAsync in one call, together with the user
            // login.
            await SaveChangesAsync(moduleComponentRelations, defaultComponents, commonResultQuestionTemplateDto, commonResultQuestionTemplateDocumentId, theme, currentUserLogin);

            #endregion


            // The theme id is read only after the save call has received the theme.
            return EntityResponse.Create(theme.Id);
        }


        public async Task<DataTableResponseDto<ProtocolQuestionTableDto>> GetProtocolQuestionTable(Guid themeId, SearchTableDto search)
        {
            var index = search.Index;
            var count = search.Count;
            var exp = search.SortExpression;
            var sortDirection = exp?.SortDirection;

            Expression<Func<ProtocolQuestion, bool>> filter = o => o.ThemeId == themeId;
            var query = _protocolQuestionPersistenceService.Raw.Where(filter);

            // The total is counted before sorting and paging, so it covers every question of the
            // theme.
            var total = await query.CountAsync();

            // Only six columns can be sorted. An unknown column, a null sort expression, or a
            // direction that is neither Ascending nor Descending yields null, and the query stays
            // unsorted.
            Func<IQueryable<ProtocolQuestion>, IOrderedQueryable<ProtocolQuestion>>? orderBy = exp switch
            {
                { ColumnPropertyPath: nameof(ProtocolQuestionTableDto.BookMark) } => sortDirection == SortDirection.Ascending ? m => m.OrderBy(o => o.BookMark)
                                                                                  : sortDirection == SortDirection.Descending ? m => m.OrderByDescending(o => o.BookMark)
                                                                                  : null,
                { ColumnPropertyPath: nameof(ProtocolQuestionTableDto.DocumentName) } => sortDirection == SortDirection.Ascending ? m => m.OrderBy(o => o.DocumentName)
                                                                                       : sortDirection == SortDirection.Descending ? m => m.OrderByDescending(o => o.DocumentName)
                                                                                       : null,
                { ColumnPropertyPath: nameof(ProtocolQuestionTableDto.Name) } => sortDirection == SortDirection.Ascending ? m => m.OrderBy(o => o.Name)
                                                                               : sortDirection == SortDirection.Descending ? m => m.OrderByDescending(o => o.Name)
                                                                               : null,
                { ColumnPropertyPath: nameof(ProtocolQuestionTableDto.AnswerCount) } => sortDirection == SortDirection.Ascending ? m => m.OrderBy(o => o.Answers.Count())
                                                                                      : sortDirection == SortDirection.Descending ? m => m.OrderByDescending(o => o.Answers.Count())
                                                                                      : null,
                { ColumnPropertyPath: nameof(ProtocolQuestionTableDto.QuestType) } => sortDirection == SortDirection.Ascending ? m => m.OrderBy(o => o.QuestType)
                                                                                    : sortDirection == SortDirection.Descending ? m => m.OrderByDescending(o => o.QuestType)
                                                                                    : null,
                { ColumnPropertyPath: nameof(ProtocolQuestionTableDto.Num) } => sortDirection == SortDirection.Ascending ? m => m.OrderBy(o => o.Num)
                                                                              : sortDirection == SortDirection.Descending ? m => m.OrderByDescending(o => o.Num)
                                                                              : null,
                _ => null
            };

            if (orderBy != null)
                query = orderBy(query);

            IReadOnlyList<ProtocolQuestion> questions;
            // When the requested count equals the total, all rows are read and the index is
            // ignored. For example, with 25 questions and count 25, all 25 come back.
            var ordered = count == total;
            if (ordered)
                questions = await query.ToArrayAsync();
            else
            {
                // Page path: with total 25, index 20 and count 10, five rows return. That is fewer
                // than count, so ordered becomes true.
                questions = await query.Skip(index).Take(count).ToArrayAsync();

                if (questions.Count < count)
                    ordered = true;
            }

            QmProtocolQuestionTable[] filtered;
            {
                // Questions are first mapped to the intermediate table model, whose QuestType
                // holds a localized string.
                filtered = _mapper.Map<QmProtocolQuestionTable[]>(questions);

                // Each localized QuestType is turned back into the enum name by scanning all
                // QuestionType values. First throws if no localized value matches.
                foreach (var question in filtered)
                    question.QuestTypeEnumName = EnumHelpers.GetValues<QuestionType>().First(o => o.ToLocalizedString() == question.QuestType).GetEnumName();
            }


            // The second mapping produces the DTOs, and the loop below pairs data[i] with
            // filtered[i] by position.
            var data = _mapper.Map<IReadOnlyList<ProtocolQuestionTableDto>>(filtered);
            for (var i = 0; i < filtered.Length; i++)
            {
                // A question counts as linked to children when its child id collection has any
                // entry.
                data[i].LinkedToChildren = filtered[i].LinkedToChildrenId.Any();
                // Attachments are loaded per question and awaited one after another, so a page of
                // N questions makes N storage calls.
                data[i].QuestAttachments = await _protocolStorageService.LoadQuestAttachmentsAsync(filtered[i].QuestAttachmentDocumentIds).ConfigureAwait(continueOnCapturedContext: false);
            }

            // The response echoes the requested index, the full total and the ordered flag worked
            // out above.
            return DataTableResponse.Create(index: index, total: total, ordered: ordered, data: data);
        }
    }
}
