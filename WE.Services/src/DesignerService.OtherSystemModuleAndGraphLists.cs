/*
 * Builds paged, filtered and sorted grid lists of exam-test modules and training graphs for the
 * designer. Each searcher-based overload loads the user's active stands and defines a projection
 * expression from entity to grid DTO. It then composes a predicate from whichever searcher fields
 * are set, picks an ordering through SortRows, queries through _repo.FindBy and fills the rows
 * from the corporate reference service. Finally it writes the total count and a possibly adjusted
 * page back into the searcher. The request-based overloads delegate to mapping helpers and then
 * fill from the corporate reference. The private filter helpers return expression trees, not
 * delegates, so they can be combined with the other predicates.
 */
using System.Linq.Expressions;
using AutoMapper;
using WE.Common.Dto;
using WE.Common.Dto.Extensions;
using WE.Common.Extensions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Interfaces;
using WE.Services.Contracts.BusinessServices;
using WE.Services.Contracts.Integrational;
using WE.Services.Contracts.Permissions;
using WE.Services.Contracts.ProtocolDox;
using WE.Services.Contracts.Searcher;
using WE.Services.Extensions;
using WE.Services.Interfaces.Business;
using WE.Services.Interfaces.Foundation;
using static WE.Services.Contracts.Searcher.SearcherFilters.ModuleSearchDto;
using static WE.Services.Contracts.Searcher.SearcherFilters.TrainingGraphSearchDto;

namespace WE.Services
{
    /// <summary>
    /// Сервис конструктора.
    /// </summary>
    internal sealed partial class DesignerService : IDesignerService
    {
        public async Task<IEnumerable<ModuleGridDto>> GetModuleListAsync(
            ModuleRequestDto request
        )
        {
            // The mapped sequence is materialized once, so the rows that
            // FillFromCorporateReference receives are the same objects that are returned.
            var result = (await GetModuleMappingAsync(request)).ToList();
            await FillFromCorporateReference(result);
            return result;
        }

        /// <summary>
        /// Собирает список записей по фильтру реестра экзаменационных тестов.
        /// </summary>
        public async Task<ModuleGridDto[]> GetModuleListAsync(ModuleSearchDto searcher)
        {
            // The stands lookup is indexed by each module's data area inside the projection.
            // AllowChangeStand is true only when that area's stand is Prod.
            var stands = await _standService.GetUserActiveStandsAsync();
            // The default group permission is captured by both the projection and the
            // CasinoPSUEditBlock filter, so the two apply one rule. A user whose default group is
            // the PSU admin, matched by name or by system id, never sees a module as blocked.
            var defGroupPerm = await _groupService.GetDefaultGroupPermissionAsync();

            // BlockedByCasinoPSU is true only when five things hold: the module has a corporate
            // reference, that reference blocks PSU editing, its product type is absent or
            // ExamTest, the user is not the PSU admin, and the module does not allow editing by
            // PSU. QuestionCount counts only active questions, and RelatedPrograms joins the names
            // of owner program links with "; ".
            Expression<Func<Module, ModuleGridDto>> expression = module => new ModuleGridDto
            {
                Id = module.Id,
                CorpRef = module.CorpRef,
                Num = module.Num,
                Name = module.Name,
                Internal = module.Internal,
                DataArea = new CommonCode
                {
                    Mnemocode = module.DataArea,
                    Name = module.Filial.Name
                },
                ShowProtocol = module.ShowProtocol,
                BlockedByCasinoPSU = module.CorpRefId != null &&
                                    module.CorpReference.BlockingEditPSU &&
                                    (!module.CorpReference.ProductTypeId.HasValue ||
                                        module.CorpReference.ProductTypeId.Value == (int)ProductTypeEnum.ExamTest) &&
                                    (defGroupPerm == null || defGroupPerm.Name != PerGroupDefault.AdminPsu &&
                                        defGroupPerm.Id != (int)PerGroupSys.AdminPsu) &&
                                    !module.AllowEditByPSU,
                IncludeInControlAll = module.IncludeInControlAll,
                SaveMaximumRating = module.SaveMaximumRating,
                ComponentType = module.ComponentType,
                QuestionCount = module.Questions.Count(x => x.Question.State == (int)QuestionStateEnum.Active),
                RelatedPrograms = string.Join("; ", module.Programs.Where(x => x.Owner).Select(x => x.Program.Name)),
                UserHasChanged = module.UserHasChanged,
                DateOfChange = module.DateOfChange,
                AllowChangeStand = stands[module.DataArea] == StandId.Prod
            };

            // Each set field ANDs one more condition onto a True seed, so with no filters every
            // module matches.
            var where = PredicateBuilder.True<Module>();
            if (searcher.NameOrNumber.IsNotEmpty())
                where = where.And(FilterByNameOrNum(searcher.NameOrNumber!));
            if (searcher.Name.IsNotEmpty())
                where = where.And(module => module.Name.Contains(searcher.Name!));
            if (searcher.Number.HasValue)
                where = where.And(FilterByNum(searcher.Number.Value));
            // When DataAreas is null, the null-conditional yields null and the comparison is
            // false. So a null or empty array skips the filter, and the same pattern holds for
            // ComponentTypes and ProgramIds.
            if (searcher.DataAreas?.Length > 0)
                where = where.And(module => searcher.DataAreas.Contains(module.DataArea));
            if (searcher.Internal.HasValue)
                where = where.And(module => module.Internal == searcher.Internal.Value);
            if (searcher.ShowProtocol.HasValue)
                where = where.And(module => module.ShowProtocol == searcher.ShowProtocol.Value);
            if (searcher.IncludeInControlAll.HasValue)
                where = where.And(module => module.IncludeInControlAll == searcher.IncludeInControlAll.Value);
            if (searcher.SaveMaximumRating.HasValue)
                where = where.And(module => module.SaveMaximumRating == searcher.SaveMaximumRating.Value);
            if (searcher.CorporateReferenceId.HasValue)
                where = where.And(module => module.CorporateReferenceId == searcher.CorporateReferenceId.Value);
            if (searcher.ComponentTypes?.Length > 0)
                where = where.And(module => searcher.ComponentTypes.Contains(module.ComponentType));
            // From and To together form an inclusive range. For example, From 5 and To 10 keep
            // modules with 5 to 10 active questions.
            if (searcher.QuestionsCountFrom.HasValue)
                where = where.And(FilterByQuestionCount(searcher.QuestionsCountFrom!.Value, GreaterOrEqually));
            if (searcher.QuestionsCountTo.HasValue)
                where = where.And(FilterByQuestionCount(searcher.QuestionsCountTo!.Value, LessOrEqually));
            if (searcher.ProgramIds?.Length > 0)
            {
                // The seed is False so that OR-ing one condition per id means "linked to any of
                // these programs". This filter checks active program links, while RelatedPrograms
                // shows owner links.
                var predicate1 = PredicateBuilder.False<Module>();
                foreach (var programId in searcher.ProgramIds)
                    predicate1 = predicate1.Or(module => module.Programs.Where(x => x.Active).Select(x => x.ProgramId).Contains(programId));
                where = where.And(predicate1);
            }
            if (searcher.Modifier.IsNotEmpty())
                where = where.And(module => module.UserHasChanged == searcher.Modifier);
            // The start bound is truncated to midnight, so the whole first day is included.
            if (searcher.DateChangeFrom.HasValue)
                where = where.And(module => module.DateOfChange >= searcher.DateChangeFrom.Value.Date);
            // The end bound becomes the last millisecond of the given day. For example, a To value
            // of 15:00 on some day still includes changes made at 23:59 that day.
            if (searcher.DateChangeTo.HasValue)
                where = where.And(module => module.DateOfChange <= searcher.DateChangeTo.Value.Date.AddDays(1).AddMilliseconds(-1));
            // A value of 1 keeps blocked modules, and any other value keeps unblocked ones. For
            // the PSU admin the predicate stays True, so this filter has no effect, matching the
            // projection that reports nothing as blocked for that user.
            if (searcher.CasinoPSUEditBlock.HasValue)
            {
                var predicate = PredicateBuilder.True<Module>();
                if (defGroupPerm == null || defGroupPerm.Name != PerGroupDefault.AdminPsu && defGroupPerm.Id != (int)PerGroupSys.AdminPsu)
                {
                    predicate = searcher.CasinoPSUEditBlock == 1
                        ? predicate.And(m => m.CorporateReference != null && m.CorporateReference.BlockingEditPSU && !m.AllowEditByPSU &&
                            (!m.CorporateReference.ProductTypeId.HasValue || m.CorporateReference.ProductTypeId == (int)ProductTypeEnum.ExamTest))
                        : predicate.And(m => m.CorporateReference == null || !m.CorporateReference.BlockingEditPSU ||
                            m.AllowEditByPSU || m.CorporateReference.ProductTypeId.HasValue &&
                            m.CorporateReference.ProductTypeId != (int)ProductTypeEnum.ExamTest);
                }
                where = where.And(predicate);
            }

            // Orders by the name of the first owner program. The descending branch below inlines
            // the same key.
            var relatedProgramsSort = (IQueryable<Module> x) => x.OrderBy(m => m.Programs.Where(x => x.Owner).Select(x => x.Program.Name).FirstOrDefault());
            // The fallback callback passed to SortRows stores the default ordering here, which is
            // newest change first, then number descending. When the callback has run, this value
            // replaces whatever SortRows returned.
            IOrderedQueryable<Module>? orderByDefault = null;
            var orderBy = SortRows(searcher.SortRow, searcher.SortDirection, new Dictionary<string, Func<IQueryable<Module>, IOrderedQueryable<Module>>>()
            {
                { nameof(ModuleGridDto.Num), x => searcher.SortDirection == "asc" ? x.OrderBy(m => m.Num) : x.OrderByDescending(m => m.Num) },
                { nameof(ModuleGridDto.RelatedPrograms), x => searcher.SortDirection == "asc" ? relatedProgramsSort(x) : x.OrderByDescending(m => m.Programs.Where(x => x.Owner).Select(x => x.Program.Name).FirstOrDefault()) },
                { nameof(ModuleGridDto.UserHasChanged), x => searcher.SortDirection == "asc" ? x.OrderBy(m => m.UserHasChanged) : x.OrderByDescending(m => m.UserHasChanged) },
            }, x => orderByDefault = x.OrderByDescending(m => m.DateOfChange).ThenByDescending(m => m.Num));
            if (orderByDefault != null)
                orderBy = orderByDefault;

            var list = await _repo.FindBy<Module, ModuleGridDto>(expression, where, orderBy, searcher.PageSize, searcher.Page);
            await list.FillFromCorporateReference(_corRefService);

            // The count uses the same predicate but ignores paging, so ItemsCount is the total
            // across all pages.
            searcher.ItemsCount = await _repo.CountModules(where);
            // When the requested page comes back empty, the page number is stepped back by one,
            // for example from 3 to 2. The list is not refetched, so the empty result is still
            // returned.
            searcher.Page = list.Length == 0 ? searcher.Page - 1 : searcher.Page;

            return list;
        }

        public async Task<IEnumerable<TrainingGraphGridDto>> GetTrainingGraphListAsync(
            TrainingGraphRequestDto request
        )
        {
            // Materialized once for the same reason as the module list: the filled rows are the
            // returned rows.
            var results = (await GetTrainingGraphMappingAsync(request)).ToList();
            await FillFromCorporateReference(results);
            return results;
        }

        /// <summary>
        /// Projects the same stand-based AllowChangeStand flag as the module list, but filters only
        /// on the training schema.
        /// </summary>
        public async Task<IEnumerable<TrainingGraphGridDto>> GetTrainingGraphListAsync(TrainingGraphSearchDto searcher)
        {
            var stands = await _standService.GetUserActiveStandsAsync();

            Expression<Func<TrainingGraph, TrainingGraphGridDto>> expression = tg => new TrainingGraphGridDto
            {
                Id = tg.Id,
                CorpRef = tg.CorpRef,
                Name = tg.Name,
                Penalty = tg.Penalty,
                Comment = tg.Comment,
                ProtocolTemplate = tg.ProtocolTemplate,
                ProtocolType = tg.ProtocolType,
                ProtocolPrin = tg.ProtocolPrin,
                ProtocolPublish = tg.ProtocolPublish,
                ProtocolPublishSchedule = tg.ProtocolPublishSchedule,
                ProtocolPublishTesting = tg.ProtocolPublishTesting,
                ProtocolPublishCertification = tg.ProtocolPublishCertification,
                TrainingSchema = new TrainingSchemaDto
                {
                    Id = tg.TrainingSchemaId,
                    Name = tg.TrainingSchema.Name
                },
                ControlAllType = tg.ControlAllType,
                ControlAllTypeFrom = tg.ControlAllTypeFrom,
                DataArea = new CommonCode
                {
                    Mnemocode = tg.DataArea,
                    Name = tg.Filial.Name
                },
                ModifierBy = tg.UserHasChanged,
                ModifierAt = tg.DateOfChange,
                AllowChangeStand = stands[tg.DataArea] == StandId.Prod
            };

            var where = PredicateBuilder.True<TrainingGraph>();
            if (searcher.TrainingSchemaId.HasValue)
                where = where.And(m => m.TrainingSchemaId == searcher.TrainingSchemaId);

            // Only the TrainingSchema column has a custom sort, by schema name in the given
            // direction. No default callback is passed here.
            var orderBy = SortRows(searcher.SortRow, searcher.SortDirection, new Dictionary<string, Func<IQueryable<TrainingGraph>, IOrderedQueryable<TrainingGraph>>>()
            {
                { nameof(TrainingGraphGridDto.TrainingSchema), x => (IOrderedQueryable<TrainingGraph>)_repo.OrderBy(x, searcher.SortDirection, m => m.TrainingSchema.Name) },
            });
            // A page size of zero or less is passed as null instead of being forwarded.
            var list = await _repo.FindBy(expression, where, orderBy, searcher.PageSize > 0 ? searcher.PageSize : null, searcher.Page);
            await list.FillFromCorporateReference(_corRefService);

            // The total count comes from the unpaged predicate, and the page adjustment below
            // matches the module list.
            searcher.ItemsCount = await _repo.CountBy(where);
            searcher.Page = list.Length == 0 ? searcher.Page - 1 : searcher.Page;

            return list;
        }

        private static Expression<Func<Module, bool>> FilterByNum(long? num) =>
            module => module.Num == num;

        /// <summary>
        /// Parses the text once, outside the expression, so isNum and num enter the tree as
        /// captured values. For example, "42" matches names containing "42" or Num equal to 42,
        /// while "abc" matches by name only.
        /// </summary>
        private static Expression<Func<Module, bool>> FilterByNameOrNum(string str)
        {
            var isNum = long.TryParse(str, out long num);
            return module =>
                module.Name.Contains(str) ||
                isNum && module.Num == num;
        }

        private static Expression<Func<Module, bool>> FilterByQuestionCount(
            int number, Func<int, int, bool> comparison)
        {
            // Compares delegates by the method they wrap, so passing the GreaterOrEqually or
            // LessOrEqually method group selects a tree with >= or <= written directly into it.
            // Any other comparison is invoked as a delegate inside the expression.
            if (comparison == (Func<int, int, bool>)GreaterOrEqually)
                return m => m.Questions.Count(x => x.Question.State == (int)QuestionStateEnum.Active) >= number;
            if (comparison == (Func<int, int, bool>)LessOrEqually)
                return m => m.Questions.Count(x => x.Question.State == (int)QuestionStateEnum.Active) <= number;
            return m => comparison(
                m.Questions.Count(x => x.Question.State == (int)QuestionStateEnum.Active),
                number);
        }

        private static bool GreaterOrEqually(int value, int number) => value >= number;
        private static bool LessOrEqually(int value, int number) => value <= number;
    }
}
