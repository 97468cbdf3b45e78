/*
 * Reads ticket-form field settings, builds a paged registry of group programs with summary
 * counters, and creates services, all through UnitOfWork repositories. GetTicketForm and
 * GetDisabledTicketFormFields project TicketForm rows, and GetVisibleAndEnabledTicketFormFields
 * subtracts the disabled codes from every TicketFormEnum value. GetGroupProgramServiceFilteredList
 * narrows GroupProgram rows by request filters, the current user and the "AccessCourseData"
 * configuration value. It then pages and projects the rows to DTOs and fills a notification
 * dictionary through CountPublish and CountListener. AddService builds an inactive Service and
 * saves it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using MimeKit;
using WE.AS;
using WE.AS.DTO;
using WE.AS.Helpers;
using WE.AS.Helpers.Models;
using WE.Common.AS;
using WE.Common.Extensions;
using WE.Common.Interfaces;
using WE.Common.Models;
using WE.Domain.Core.Constants;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Entities.ViewModels;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Extensions;
using WE.Domain.Core.HelpClass;
using WE.Domain.Core.Interfaces;
using WE.Services.ICorporateReferenceInteraction.Contracts;
using WE.Services.IProtocolStorageInteraction.Contracts;
using WE.Services.Interfaces.Business;
using WE.Services.Interfaces.Business.Helpers;
using WE.Services.Interfaces.Business.Helpers.Models;
using Task = System.Threading.Tasks.Task;

namespace WE.Services
{
    /// <summary>
    /// Сервис по работе с услугами Отдела организации обучения.
    /// </summary>
    internal sealed partial class TutoringService : ITutoringService
    {
        #region Поля

        private readonly ICorporateReferenceInteractionContractService _referenceInteractionService;
        private readonly IProtocolStorageInteractionContractService _protocolInteractionService;

        #endregion

        #region Методы

        /// <summary>
        ///     Метод позволяет получить просматриваемую форму заявки
        /// </summary>
        /// <returns> Просматриваемые поля формы заявки </returns>
        public List<TicketFormData> GetTicketForm()
        {
            // Every TicketForm row is returned, whatever its program, ordered by DateOfChange.
            // IsEnabled comes from the owning program's IsReadOnly, so all fields of a read-only
            // program come out disabled. The stored integers are cast straight to TicketFormEnum
            // and TypeOfCell.
            var form = UnitOfWork.TicketFormRepository.GetQuery()
                .OrderBy(item => item.DateOfChange)
                .Select(item => new TicketFormData
                {
                    DataSourceName = item.DataSourceName,
                    Id = item.Id,
                    IsEnabled = !item.Program.IsReadOnly,
                    IsVisible = item.IsVisible,
                    Name = item.Name,
                    Num = item.Num,
                    Required = item.Required,
                    TicketFormEnumId = (TicketFormEnum)item.TicketFormEnumId,
                    TypeOfCell = (TypeOfCell)item.TypeOfCell
                })
                .ToList();

            return form;
        }

        /// <summary>
        ///     Метод получения списка пейджинга реестра услуг.
        /// </summary>
        /// <param name="query">Параметры запроса.</param>
        /// <returns>Результирующий объект.</returns>
        public PagingResult GetGroupProgramServiceFilteredList(PageQuery query)
        {
            (int skip, int take) = (query.SizeRows * query.Page, query.SizeRows);

            // Получение пользователя
            var authorizedUser = GetCurrentUser();

            //признак того что в фильтре выбран год
            var isTrainingForm = false;

            //признак того что товарищ (персона) является слушателем
            var isCurrentUserPerson = false;

            // A Year filter counts only when it is scalar and its value is non-empty. An
            // array-valued or empty Year filter leaves isTrainingForm false, so the active-module
            // and ticket restriction below still applies.
            var validate = query.ValidateFilters.FirstOrDefault(item => item.Name == "Year");
            if (validate != null && !validate.IsArray && validate.Value != "")
                isTrainingForm = true;

            // The same scalar and non-empty test drives isCurrentUserPerson. That flag both adds
            // the Person filter and later limits the page to groups that have pins.
            validate = query.ValidateFilters.FirstOrDefault(item => item.Name == "CurrentUserPerson");
            if (validate != null && !validate.IsArray && validate.Value != "")
                isCurrentUserPerson = true;

            // This adds to the caller's filter list before GetFilteredQueryable and the Any check
            // below, so the Person filter reaches both. It is added only when the current user has
            // a Person.
            if (isCurrentUserPerson && authorizedUser.Person != null)
                query.ValidateFilters.Add(new QueryFilter
                {
                    Name = "Person",
                    Value = authorizedUser.Person.Id.ToString()
                });

            // The query passed in already carries any Person filter added above.
            var queryable = GetFilteredQueryable<GroupProgram>(query);

            //выбор ДПО программ
            queryable = queryable.Where(item => item.Program.BasedOn == null);

            //если пользователь анонимный то выбираем программы ДПО в которых выставлен признак показывать протокол на сайте
            if (authorizedUser.Person == null)
                queryable = queryable.Where(item => item.Program.ShowProtocol);

            // Если фильтр НЕ пустой - используем фильтрацию.
            if (query.ValidateFilters.Any())
                queryable = queryable.Where(GetPredicate(GroupProgramPredication(), query.ValidateFilters));

            //фильтрация прав доступа
            var accessCourse = authorizedUser.Person == null ? 0 : GetValueFromConfigure<int>("AccessCourseData");

            // Anonymous users always get 0 here. For signed-in users, 0 and 2 keep only programs
            // with IncludeInControlAll, while 1 or any other value keeps everything. For example,
            // a signed-in user with a configured value of 2 is filtered the same way as an
            // anonymous one.
            queryable = accessCourse switch
            {
                0 => queryable.Where(item => item.Program.IncludeInControlAll),
                1 => queryable,
                2 => queryable.Where(item => item.Program.IncludeInControlAll),
                _ => queryable
            };

            //если в фильтре не выбран год, показываем программы ДПО с активными модулями
            if (!isTrainingForm)
                queryable = queryable.Where(item => item.Program.Modules.Where(m => m.Active).Count() > 0 && (item.Program.Tickets.Where(x => x.Active).Count() > 0 || accessCourse != 0));

            // The pin restriction goes on a separate variable, so only the returned page is
            // affected. The counters built from queryable below still include groups without pins.
            var queryable3 = queryable;

            //для слушателей фильтр на закрытые процедуры
            if (isCurrentUserPerson)
                queryable3 = queryable3.Where(item => item.Pins.Any());

            // Page is zero-based. For example, SizeRows 20 and Page 2 give skip 40 and take 20.
            var pagingResult = GetPagingResult(queryable3, take, skip, query.OrderingParams);

            // This page-only copy feeds CountListener, so the listener counter covers only the
            // groups on the current page.
            var listGroupProgram = new List<GroupProgram>(pagingResult.List);

            // The projection runs over the in-memory page list. Registred counts the program's
            // tickets that have at least one pin with a null Cancellation. HoursNum sums the hours
            // of all modules, active or not, and NumberOfRegistration is this group's pin count.
            var result = listGroupProgram.Select(item => new
            {
                item.Id,
                ProgramName = item.Program.Name,
                FilialName = item.Program.Filial.Name,
                item.StartDate,
                item.EndDate,
                item.TrainingForm,
                item.CostOne,
                CostHour = item.Program.Price,
                item.CertNum,
                Registred = item.Program.Tickets.Count(t => t.Pins.Count(p => p.Cancellation == null) > 0),
                item.Active,
                item.UserHasChanged,
                item.DateOfChange,
                item.Seats,
                NumberOfRegistration = item.Pins.Count,
                item.IsOpened,
                HoursNum = item.Program.Modules.Sum(x => x.Hours),
                HasGroupProgramViews = item.GroupProgramViews.Any()
            }).ToList().Select(item => new DTOGroupProgramService
            {
                Id = item.Id,
                ProgramName = item.ProgramName,
                FilialName = item.FilialName,
                StartDate = item.StartDate,
                EndDate = item.EndDate,
                TrainingForm = item.TrainingForm,
                CostOne = item.CostOne,
                CostHour = item.CostHour,
                CertNum = item.CertNum,
                Registred = item.Registred,
                Active = item.Active,
                UserHasChanged = item.UserHasChanged,
                DateOfChange = item.DateOfChange,
                Seats = item.Seats,
                NumberOfRegistration = item.NumberOfRegistration,
                IsOpened = item.IsOpened,
                HoursNum = item.HoursNum,
                HasGroupProgramViews = item.HasGroupProgramViews
            }).ToList();

            // The whole filtered query, before pin filtering and paging, is materialized for the
            // counters. DistinctBy keeps the first group per ProgramId, so the program-level
            // counters count each program once. For example, three groups across two programs give
            // devided.Count 2.
            var listForCount = queryable.ToList();
            var devided = listForCount.DistinctBy(x => x.ProgramId).ToList();

            // The GroupProgram page in the paging result is replaced by the DTO list.
            pagingResult.List = result;
            // The "not_published" entry holds the number of distinct programs. Paid and free are
            // decided by the CostHour of each kept group, and a negative CostHour would fall into
            // neither count.
            pagingResult.Notification = new Dictionary<string, string>
            {
                { "reestr_programm_published", CountPublish(listForCount).ToString() },
                { "reestr_programm_not_published", devided.Count.ToString() },
                { "reestr_programm_paid", devided.Count(x => x.CostHour > 0).ToString() },
                { "reestr_programm_free", devided.Count(x => x.CostHour == 0).ToString() },
                { "reestr_programm_listener", CountListener(listGroupProgram).ToString() }
            };

            return pagingResult;
        }

        /// <summary>
        ///     Метод получения кол-ва опубликованных программ.
        /// </summary>
        /// <param name="queryGroupPrograms">Список услуг(групп программ).</param>
        /// <returns>Кол-во опубликованных программ.</returns>
        private int CountPublish(List<GroupProgram> queryGroupPrograms)
        {
            // The three counts cover disjoint sets of distinct programs: those with an active
            // module, those with no active module but an active ticket, and those with neither.
            // Because the sets do not overlap, their sum counts each program at most once. Here
            // the configuration value is read without the anonymous-user override applied by the
            // caller. For example, programs A (active module), B (active ticket only) and C
            // (neither) give 2 when the value is 0 and 3 otherwise.
            var countModules = queryGroupPrograms.Where(item => item.Program.Modules.Count(m => m.Active) > 0).DistinctBy(x => x.ProgramId).Count();
            var countTickets = queryGroupPrograms.Where(item => item.Program.Modules.Count(m => m.Active) == 0 && item.Program.Tickets.Count(x => x.Active) > 0).DistinctBy(x => x.ProgramId).Count();
            var countTicketsAccess = GetValueFromConfigure<int>("AccessCourseData") != 0 ?
                queryGroupPrograms.Where(item => !item.Program.Modules.Any(m => m.Active) && !item.Program.Tickets.Any(x => x.Active)).DistinctBy(x => x.ProgramId).Count() :
                0;

            return countModules + countTickets + countTicketsAccess;
        }

        /// <summary>
        ///     Метод получения кол-ва слушателей.
        /// </summary>
        /// <param name="queryGroupPrograms">Список услуг(групп программ).</param>
        /// <returns>Кол-во слушателей.</returns>
        private int CountListener(List<GroupProgram> queryGroupPrograms)
        {
            // The pin counts of the given groups are summed, and an empty list gives 0. For
            // example, groups with 3 and 5 pins give 8.
            var countPins = 0;
            foreach (var item in queryGroupPrograms)
                countPins += item.Pins.Count;

            return countPins;
        }

        /// <summary>
        ///     Метод позволяет получить список недоступных для редактирования полей формы заявки
        /// </summary>
        /// <returns> Список кодов недоступных для редактирования полей формы заявки </returns>
        public List<TicketFormEnum> GetDisabledTicketFormFields(Guid programId)
        {
            // Only codes of fields of the given group's program, when that program is read-only,
            // are returned, in DateOfChange order.
            var ownerProgramId = UnitOfWork.GroupProgramRepository.GetById(programId)?.Program?.Id;
            // The IsEnabled filter runs on the projected value. Since every row here belongs to
            // one program, the result is either all of that program's field codes or an empty
            // list.
            var disabledFields = UnitOfWork.TicketFormRepository.GetQuery()
                .Where(item => item.Program.Id == ownerProgramId)
                .OrderBy(item => item.DateOfChange)
                .Select(item => new TicketFormData
                {
                    Id = item.Id,
                    IsEnabled = !item.Program.IsReadOnly,
                    TicketFormEnumId = (TicketFormEnum)item.TicketFormEnumId,
                })
                .Where(item => !item.IsEnabled)
                .Select(item => item.TicketFormEnumId)
                .ToList();

            return disabledFields;
        }

        /// <summary>
        ///     Метод позволяет получить все видимые и доступные поля заявки
        /// </summary>
        /// <returns> Список кодов видимых и доступных полей заявки </returns>
        public List<TicketFormEnum> GetVisibleAndEnabledTicketFormFields(Guid programId)
        {
            // For a read-only program, no field is visible and enabled, so the lookup of disabled
            // fields is skipped.
            var program = UnitOfWork.GroupProgramRepository.GetById(programId).Program;
            if (program != null && program.IsReadOnly)
            {
                return new List<TicketFormEnum>();
            }

            // For a program that is not read-only, this list is built for the same program and so
            // holds no codes. The result is then every TicketFormEnum value.
            var closedFields = GetDisabledTicketFormFields(programId);
            // Enum.GetValues yields every declared TicketFormEnum member, so a newly added member
            // becomes visible and enabled unless it is disabled.
            var allFields = Enum.GetValues(typeof(TicketFormEnum)).Cast<TicketFormEnum>().ToList();

            return allFields.Except(closedFields).ToList();
        }

        /// <summary>
        ///     Метод позволяет добавить услугу.
        /// </summary>
        /// <param name="dto">DTO услуги</param>
        /// <param name="programId">id программы</param>
        /// <returns> Id услуги </returns>
        public Guid AddService(DTOService dto, Guid programId)
        {
            // The local category is fetched on every call and used as the fallback. It applies
            // when the requested category is not found or its Id equals 0. For example, an unknown
            // PriceCategoryId yields null, then 0, then the local category's Id.
            var localPriceCategoryId = GetLocalPriceCategory().Id;
            var categoryId = GetPriceCategory(dto.PriceCategoryId)?.Id ?? 0;
            if (categoryId == default)
                categoryId = localPriceCategoryId;

            // A new service always starts with IsActive false. A missing ServiceGroupId or TestId
            // is stored as 0, and the historical fields and TestResidue are set to null. The DTO's
            // GosHoursNum goes into GothoursNum.
            var service = new Service
            {
                ComplexityId = dto.ComplexityId,
                Content = dto.Content,
                DocType = dto.DocType,
                DocTypeOther = dto.DocTypeOther,
                GothoursNum = dto.GosHoursNum,
                IsActive = false,
                Name = dto.Name,
                PriceCategoryId = categoryId,
                ProcedureOfPassage = dto.ProcedureOfPassage,
                Program = programId,
                ServiceGroupId = dto.ServiceGroupId ?? 0,
                StudyResidueId = dto.StudyResidueId,
                Student = dto.Student,
                Teacher = dto.Teacher,
                TesterId = dto.TestId ?? 0,
                HistoricalAnchor = null,
                HistoricalSubject = null,
                HistoricalSubjectOther = null,
                TestResidue = null,
                SubjectId = dto.SubjectId
            };

            // The Id is read after Save, so the caller receives whatever Id the entity holds once
            // saved.
            service.Save();

            return service.Id;
        }

        /// <summary>
        ///     Метод позволяет получить id поля формы заявки программы
        /// </summary>
        /// <param name="programId">id программы</param>
        /// <returns> GroupProgramId </returns>
        public Guid? GetFirstGroupProgramId(Guid programId)
        {
            // Groups are ordered by StartDate, so the earliest-starting group's Id is returned, or
            // null when the program has no groups. All matching Ids are loaded even though only
            // the first is used.
            var groupProgramIdList = UnitOfWork.GroupProgramRepository.Get("Program").Where(i => i.Program.Id == programId).OrderBy(i => i.StartDate).Select(item => item.Id).ToList();

            return groupProgramIdList.Count > 0 ? groupProgramIdList[0] : null;
        }

        #endregion
    }
}
