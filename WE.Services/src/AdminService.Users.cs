/*
 * Handles user accounts for the admin service: autocomplete suggestions, reading a profile, bulk
 * deletion, creation, profile update, registration, numbering, report export, and CSV import into
 * one unit. Each public method runs its work inside a try block. The catch writes the exception to
 * the system log under the Administration subsystem at INFO level, then rethrows it with `throw;`,
 * so callers still get the original exception and stack. Validation failures are raised as plain
 * Exception with a user-facing message and go through the same log-and-rethrow path. Passwords
 * always pass through DES.Encrypt before they reach a User, and unit-level permission comes from
 * GetRightsToEditFilialDataAsync.
 */
using AutoMapper;
using WE.Common.Extensions;
using WE.Common.Security;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Keys;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Manager;
using WE.Services.Contracts;
using WE.Services.Interfaces.Business;
using System.Linq.Expressions;
using WE.Services.Interfaces.Reports;
using WE.Services.Mapper;

namespace WE.Services
{
    /// <summary>
    /// Сервис администратора (разграничение прав пользователей)
    /// </summary>
    internal sealed partial class AdminService : IAdminService
    {
        /// <summary>
        /// Получение записей автозавершения при поиске пользователей
        /// </summary>
        /// <param name="search">Параметры строки поиска</param>
        public async Task<EntityResponseDto<IReadOnlyList<string>>> GetUserAutocompleteRecordsAsync(SearchTableDto search)
        {
            try
            {
                // Blank or whitespace input leaves the term empty. The text conditions below then
                // test against an empty string instead of narrowing by content.
                var term = "";
                if (!string.IsNullOrWhiteSpace(search.search_data))
                {
                    term = search.search_data.ToLower().Trim();
                }
                // Holds the suggestions, which are capped at 15 in both branches.
                IReadOnlyList<string> kay = new List<string>();
                // Mode 5 searches the descriptions of the Roles enum in memory rather than the
                // database, so the unit and date filters below do not apply to it.
                if (search.search_param == 5)
                {
                    kay = Enums.GetDescriptions<Roles>(term, 15);
                }
                else
                {
                    // Each mode sets three things together: letter picks the column whose distinct
                    // values are returned, order sorts by that same column, and predicate adds the
                    // text condition. A mode value that has no case keeps the defaults, so it
                    // returns names filtered only by unit and date.
                    Expression<Func<User, string>> letter = (x => x.Name);
                    var predicate = PredicateBuilder.True<User>();
                    Func<IQueryable<User>, IOrderedQueryable<User>> order = x => x.OrderBy(m => m.Name);
                    switch (search.search_param)
                    {
                        case 0:
                            // Mode 0 matches the term against the name or the number's string
                            // form. For example, "3" matches numbers 3, 13 and 30, and any name
                            // containing "3".
                            predicate = predicate.And(m => m.Name.ToLower().Contains(term) || (m.Num.HasValue && m.Num.ToString().Contains(term)));
                            break;

                        case 1:
                            // Numbers are returned as strings but sorted numerically, so 2 comes
                            // before 10.
                            letter = x => x.Num.ToString();
                            order = x => x.OrderBy(m => m.Num);
                            predicate = predicate.And(m => m.Num.HasValue && m.Num.ToString().Contains(term));
                            break;

                        case 2:
                            predicate = predicate.And(m => m.Name.ToLower().Contains(term));
                            break;

                        case 3:
                            letter = x => x.Login;
                            order = x => x.OrderBy(m => m.Login);
                            predicate = predicate.And(m => m.Login.ToLower().Contains(term));
                            break;

                        case 4:
                            letter = x => x.Email;
                            order = x => x.OrderBy(m => m.Email);
                            predicate = predicate.And(m => !string.IsNullOrEmpty(m.Email) && m.Email.ToLower().Contains(term));
                            break;

                        case 6:
                            // Users with no post are excluded by the PostId check in the
                            // predicate, so the post name is only read for users that have one.
                            letter = x => x.Post.Name;
                            order = x => x.OrderBy(m => m.Post.Name);
                            predicate = predicate.And(m => m.PostId.HasValue && m.Post.Name.ToLower().Contains(term));
                            break;

                        case 7:
                            // As in mode 6, the DepartmentId check keeps users without a
                            // department out of the results.
                            letter = x => x.Department.Name;
                            order = x => x.OrderBy(m => m.Department.Name);
                            predicate = predicate.And(m => m.DepartmentId.HasValue && m.Department.Name.ToLower().Contains(term));
                            break;

                        case 9:
                            letter = x => x.UserHasChanged;
                            order = x => x.OrderBy(m => m.UserHasChanged);
                            // Users with no recorded editor never match this mode.
                            predicate = predicate.And(m => !string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(term));
                            break;
                    }

                    // The unit restriction is added after the mode switch, so it applies to every
                    // database mode.
                    if (search.filialid.HasValue)
                    {
                        predicate = predicate.And(m => m.FilialId == search.filialid.Value);
                    }

                    // The change-date range on DateOfChange is always applied; how open ends are
                    // treated depends on WhereDateBetween.
                    predicate = predicate.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);
                    // The repository applies predicate and order, projects through letter, and
                    // returns at most 15 distinct values.
                    kay = await _repositoryManager.UserRepository.GetUniqueElementsAsync(
                        predicate,
                        order,
                        letter,
                        15);
                }

                // Both branches return through this response; an unmatched search gives an empty
                // list, not an error.
                return new EntityResponseDto<IReadOnlyList<string>>(kay);
            }
            catch (Exception ex)
            {
                // The message has no user name, because this method receives none.
                await _repositoryManager.SystemLogRepository.AddAsync(
                    SubSystemType.Administration,
                    OperationType.Read,
                    DebugLevel.INFO,
                    $"Получение записей автозавершения при поиске пользователей",
                    ex);
                throw;
            }
        }

        /// <summary>
        /// Получение учетной записи пользователя
        /// </summary>
        /// <param name="id">Ключ получаемой записи</param>
        public async Task<EntityResponseDto<UserProfileSecurityDto>> GetUserAsync(Guid id)
        {
            try
            {
                // A missing profile is turned into an exception, so this method never returns a
                // response with a null profile.
                var element = await _repositoryManager.UserRepository.GetUserProfileAsync(id);
                if (element is null)
                {
                    throw new Exception("Запись не найдена");
                }

                return new EntityResponseDto<UserProfileSecurityDto>(ServiceMapper.Mapper.Map<UserProfileSecurityDto>(element));
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(
                    SubSystemType.Administration,
                    OperationType.Read,
                    DebugLevel.INFO,
                    $"Получение учётной записи пользователя {id}",
                    ex);
                throw;
            }
        }

        /// <summary>
        /// Получение учетной записи пользователя
        /// </summary>
        /// <param name="userName">Имя запрашиваемого пользователя</param>
        public async Task<EntityResponseDto<UserProfileSecurityDto>> GetUserAsync(string userName)
        {
            try
            {
                // Rejected before any query, so a blank name costs no database call.
                if (string.IsNullOrWhiteSpace(userName))
                {
                    throw new Exception("Не удалось определить имя пользователя");
                }

                var element = await _repositoryManager.UserRepository.GetUserProfileAsync(userName);
                if (element is null)
                {
                    throw new Exception("Запись не найдена");
                }

                return new EntityResponseDto<UserProfileSecurityDto>(ServiceMapper.Mapper.Map<UserProfileSecurityDto>(element));
            }
            catch (Exception ex)
            {
                // The logged message includes the requested name, which may be blank when the
                // check above failed.
                await _repositoryManager.SystemLogRepository.AddAsync(
                    SubSystemType.Administration,
                    OperationType.Read,
                    DebugLevel.INFO,
                    $"Получение учётной записи пользователя {userName}",
                    ex);
                throw;
            }
        }

        /// <summary>
        /// Множественное удаление учетных записей
        /// </summary>
        /// <param name="ids">Список ключей удаляемых учетных записей</param>
        /// <param name="userName">Имя пользователя (права доступа)</param>
        public async Task<IReadOnlyList<UserProfileDto>> DeleteUsersAsync(Guid[] ids, string userName)
        {
            try
            {
                // An empty array is rejected. A null array fails here with a
                // NullReferenceException, which is logged and rethrown like any other error.
                if (ids.Length == 0)
                {
                    throw new Exception("Полученный список ключей пуст");
                }

                // Ids with no matching record are skipped without error; only the records found
                // are checked and deleted.
                var elements = await _repositoryManager.UserRepository.GetAsync(ids);
                if (elements.Count == 0)
                {
                    throw new Exception("Записи не найдены");
                }

                // All found records must belong to one unit, so a single rights check covers the
                // whole batch. For example, two users in unit A and one in unit B form two groups
                // and the request is rejected.
                if (elements.GroupBy(m => m.FilialId).Count() != 1)
                {
                    throw new Exception("Операция множественного удаления доступна для записей, относящихся к одной структурной единице");
                }

                // The login is compared in lower case, so "Admin" and "ADMIN" are protected as
                // well.
                if (elements.Any(x => x.Login.ToLower() == "admin"))
                {
                    throw new Exception("Невозможно удалить системную учетную запись администратора «admin»");
                }

                // Safe to take the first element: the checks above guarantee at least one record
                // and a single shared FilialId.
                var filialId = elements[0].FilialId;

                if (filialId == ReferenceKeys.DataArea.Root)
                {
                    throw new Exception("Удаление пользователей корневой области данных запрещено");
                }

                // Rights are checked for the shared unit; a missing rights record counts as a
                // denial.
                var rightsToDelete = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, filialId);
                if (rightsToDelete is null || !rightsToDelete.Allowed)
                {
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");
                }

                // Deletion runs only after every check has passed. The returned list is the mapped
                // set of records that were deleted.
                await _repositoryManager.UserRepository.DeleteAsync(elements);

                return ServiceMapper.Mapper.Map<IReadOnlyList<UserProfileDto>>(elements);
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(
                    SubSystemType.Administration,
                    OperationType.Delete,
                    DebugLevel.INFO,
                    $"Удаление пользователей",
                    ex,
                    userName);
                throw;
            }
        }

        /// <summary>
        /// Добавление учетной записи пользователя
        /// </summary>
        /// <param name="data">Добавляемые данные</param>
        /// <param name="userName">Имя пользователя (для сохранения сведений в журнале и для получения прав)</param>
        public async Task AddUserAsync(UserProfileSecurityDto data, string userName)
        {
            try
            {
                // Name, login and unit are required; the password, email, department and post may
                // be empty.
                if (data is null || string.IsNullOrEmpty(data.Name) || string.IsNullOrEmpty(data.Login) || data.FilialId is null)
                {
                    throw new Exception("Полученная модель пуста или некорректно заданы обязательные поля");
                }

                if (data.FilialId == ReferenceKeys.DataArea.Root)
                {
                    throw new Exception("Создание новой учётной записи пользователя в корневой области данных запрещено");
                }

                // The curator flag needs a department. The flag itself is not stored: the
                // constructor below passes false.
                if (data.DepartmentId is null && data.DepartmentCurator)
                {
                    throw new Exception("Невозможно установить признак «Проверяющий» при отсутствии подразделения у пользователя");
                }
                // The login must be unused. Whether case is ignored depends on UserExist.
                if (await _repositoryManager.UserRepository.UserExist(data.Login))
                {
                    throw new Exception("Пользователь с таким логином уже существует");
                }
                // The key is taken from data.Id. The role is always Roles.User and the curator
                // flag always false, whatever the input says, and userName is recorded as the
                // author.
                await _repositoryManager.UserRepository.AddAsync(new User(data.Id,
                    data.Num,
                    data.Name,
                    data.Login,
                    DES.Encrypt(data.Password),
                    data.Email,
                    Roles.User,
                    data.FilialId,
                    data.DepartmentId,
                    false,
                    data.PostId,
                    userName));
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(
                    SubSystemType.Administration,
                    OperationType.Create,
                    DebugLevel.INFO,
                    $"Создание новой учётной записи пользователя",
                    ex,
                    userName);
                throw;
            }
        }

        /// <summary>
        /// Обновление информации профиля пользователя
        /// </summary>
        /// <param name="data">Обновляемые данные</param>
        /// <param name="userName">Имя пользователя</param>  
        public async Task UpdateProfileAsync(UserProfileSecurityDto data, string userName)
        {
            try
            {
                // Same required fields as creation, so a partial update that omits the name or
                // login is rejected.
                if (data is null || string.IsNullOrEmpty(data.Name) || string.IsNullOrEmpty(data.Login) || data.FilialId is null)
                {
                    throw new Exception("Полученная модель пуста или некорректно заданы обязательные поля");
                }
                // This checks the unit sent in the request, not the stored one.
                if (data.FilialId == ReferenceKeys.DataArea.Root)
                {
                    throw new Exception("Редактирование параметров учётной записи пользователя корневой области данных запрещено");
                }

                var element = await _repositoryManager.UserRepository.GetAsync(data.Id);
                if (element is null)
                {
                    throw new Exception("Запись не найдена");
                }
                // Uses the stored curator flag, so a curator cannot lose their department through
                // this call.
                if (data.DepartmentId is null && element.DepartmentCurator)
                {
                    throw new Exception("Невозможно удалить подразделение при наличии признака «Проверяющий»");
                }

                // The login cannot change here; only a difference in letter case is accepted.
                if (element.Login.ToLower() != data.Login.ToLower())
                {
                    throw new Exception("У вас недостаточно прав для смены логина");
                }
                // Unit, number, login and role are not passed to Update, so they keep their stored
                // values. The password is encrypted again from the request on every update.
                element.Update(data.Name, DES.Encrypt(data.Password), data.Email, data.DepartmentId, data.PostId,
                data.ProfileName);

                await _repositoryManager.UserRepository.UpdateAsync(element);
            }
            catch (Exception ex)
            {
                // data may be null when the first check fails, hence the null-conditional access.
                await _repositoryManager.SystemLogRepository.AddAsync(
                    SubSystemType.Administration,
                    OperationType.Update,
                    DebugLevel.INFO,
                    $"Обновление учётной записи пользователя {data?.Id}",
                    ex,
                    userName);
                throw;
            }
        }

        /// <summary>
        /// Подтверждение регистрации учетной записи пользователя
        /// </summary>
        /// <param name="data">Обновляемые данные</param>
        /// <param name="userName">Имя пользователя (права доступа для редактирования и сведения в журнал)</param>
        public async Task ConfirmProfileAsync(UserProfileSecurityDto data, string userName)
        {
            try
            {
                // Validation matches AddUserAsync step for step.
                if (data is null || string.IsNullOrEmpty(data.Name) || string.IsNullOrEmpty(data.Login) || data.FilialId is null)
                {
                    throw new Exception("Полученная модель пуста или некорректно заданы обязательные поля");
                }

                if (data.FilialId == ReferenceKeys.DataArea.Root)
                {
                    throw new Exception("Создание новой учётной записи пользователя в корневой области данных запрещено");
                }
                if (data.DepartmentId is null && data.DepartmentCurator)
                {
                    throw new Exception("Невозможно установить признак «Проверяющий» при отсутствии подразделения у пользователя");
                }

                if (await _repositoryManager.UserRepository.UserExist(data.Login))
                {
                    throw new Exception("Пользователь с таким логином уже существует");
                }

                // Unlike AddUserAsync, this constructor call gets no id from the request, so the
                // new record's key is not taken from data.Id. The role is Roles.User and the
                // curator flag false here as well.
                await _repositoryManager.UserRepository.AddAsync(new User(
                    data.Num,
                    data.Name,
                    data.Login,
                    DES.Encrypt(data.Password),
                    data.Email,
                    Roles.User,
                    data.FilialId,
                    data.DepartmentId,
                    false,
                    data.PostId,
                    userName));
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(
                    SubSystemType.Administration,
                    OperationType.Create,
                    DebugLevel.INFO,
                    $"Создание новой учётной записи пользователя",
                    ex,
                    userName);
                throw;
            }
        }

        /// <summary>
        /// Получение следующего порядкового номера добавляемого сотрудника в рамках филиала
        /// </summary>
        /// <param name="filialId">Ключ филиала</param>
        public async Task<SimpleResponseDto<int>> GetNextUserNumberAsync(Guid? filialId)
        {
            try
            {
                // The next number is per unit; a null filialId is passed to the repository
                // unchanged.
                var num = await _repositoryManager.UserRepository.GetNextNumberAsync(filialId);
                return new SimpleResponseDto<int>(num);
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(
                    SubSystemType.Administration,
                    OperationType.Read,
                    DebugLevel.INFO,
                    $"Получение следующего номера учётной записи пользователя",
                    ex);
                throw;
            }
        }

        /// <summary>
        /// Формирование отчета справочника сотрудников
        /// </summary>
        /// <param name="search">Параметры поиска</param>
        /// <param name="format">Формат выгрузки</param>
        /// <param name="template">Текст шаблона представления данных</param>
        public async Task<FileDto> GetUserReportAsync(SearchTableDto search, string format, string template)
        {
            try
            {
                // The filter and sort come from the search parameters, so the report uses the same
                // criteria as the table view.
                var predicate = GetUserSearchPredicate(search);
                var postOrderPredicate = GetUserOrderPredicate(search);
                // Paging is 1-based. For example, page 3 with 20 rows skips 40 and takes 20, so
                // the export holds only the current page.
                var users = await _repositoryManager.UserRepository.GetUsersAsync(
                    predicate, postOrderPredicate,
                    (search.page - 1) * search.rows,
                    search.rows);
                // Records are mapped to DTOs before the generator builds the file bytes in the
                // requested format with the given template.
                var fileContents = _reportGenerator.BuildUserReport(ServiceMapper.Mapper.Map<IReadOnlyList<UserProfileDto>>(users), format, template);
                return new FileDto("Пользователи", format, fileContents);
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(
                    SubSystemType.Administration,
                    OperationType.Read,
                    DebugLevel.INFO,
                    $"Экспорт справочника пользователей",
                    ex);
                throw;
            }
        }

        /// <summary>
        /// Формирование шаблона данных для импорта
        /// </summary>        
        public async Task<FileDto> GetUserImportTemplateAsync()
        {
            try
            {
                // No database access is needed here; the file name and ".csv" extension are fixed.
                var fileContents = _reportGenerator.BuildUserImportTemplate();
                return new FileDto("Шаблон импорта пользователей", ".csv", fileContents);
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(
                    SubSystemType.Administration,
                    OperationType.Read,
                    DebugLevel.INFO,
                    $"Формирование шаблона импорта пользователей",
                    ex);
                throw;
            }
        }
        /// <summary>
        /// Импорт пользователей из файла
        /// </summary>
        public async Task<int> ImportUsersAsync(MemoryStream ms, Guid filialId, string userName)
        {
            try
            {
                // The root check comes before the rights lookup, so it applies even to users with
                // full rights.
                if (filialId == ReferenceKeys.DataArea.Root)
                {
                    throw new Exception("Создание новых учётных записей в корневой области данных запрещено");
                }
                // The ProfileName of this rights record is recorded as the author of every
                // imported user.
                var rightsToAdd = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, filialId);
                if (rightsToAdd is null || !rightsToAdd.Allowed)
                {
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");
                }

                // An empty parse returns 0 without touching the database.
                var importData = _reportGenerator.ParseUserImportTemplate(ms);
                if (importData.Count == 0)
                {
                    return 0;
                }

                List<User> addUsers = new List<User>();
                // The unit's posts, its departments, the existing user names and the starting
                // number are each read once before the loop. The empty term lists all posts and
                // departments.
                var dbPosts = await _repositoryManager.PostRepository.GetKeyNamesAsync(filialId, "");
                var dbDeparts = await _repositoryManager.DepartmentRepository.GetKeyNamesAsync(filialId, "");
                var dbUsersName = await _repositoryManager.UserRepository.GetUsersNameAsync();
                // The number grows by one per accepted row. For example, if the next number is 41
                // and three rows are accepted, they get 41, 42 and 43.
                var num = await _repositoryManager.UserRepository.GetNextNumberAsync(filialId);

                foreach (var row in importData)
                {
                    // A row is skipped if its name or login is blank, or if the login, trimmed and
                    // lowered, is already in dbUsersName. That list is read once and is not
                    // extended with rows accepted from the file.
                    if (!string.IsNullOrWhiteSpace(row.Name) && !string.IsNullOrWhiteSpace(row.Login)
                        && (dbUsersName.Where(m => m == row.Login.Trim().ToLower()).FirstOrDefault() is null))
                    {
                        Guid? DepartmentId = null;
                        Guid? PostId = null;

                        if (!string.IsNullOrEmpty(row.DepartmentName))
                        {
                            // The department is matched by name ignoring case and surrounding
                            // spaces. When nothing matches, FirstOrDefault yields Guid.Empty,
                            // which is turned into null so the user is imported without a
                            // department instead of failing.
                            DepartmentId = dbDeparts.Where(m => m.Name.ToLower() == row.DepartmentName.Trim().ToLower())
                                                  .Select(m => m.Id)
                                                  .FirstOrDefault();
                            if (DepartmentId == Guid.Empty)
                            {
                                DepartmentId = null;
                            }
                        }

                        if (!string.IsNullOrEmpty(row.PostName))
                        {
                            // Posts are resolved the same way as departments, including the
                            // Guid.Empty-to-null step.
                            PostId = dbPosts.Where(m => m.Name.ToLower() == row.PostName.Trim().ToLower())
                                                  .Select(m => m.Id)
                                                  .FirstOrDefault();
                            if (PostId == Guid.Empty)
                            {
                                PostId = null;
                            }
                        }
                        // Each user gets a random 16-hex-digit password, encrypted before storage,
                        // and the curator flag is taken from the row as is.
                        addUsers.Add(new User(num++,
                                              row.Name,
                                              row.Login,
                                              DES.Encrypt(System.Security.Cryptography.RandomNumberGenerator.GetHexString(16)),
                                              row.Email,
                                              Roles.User,
                                              filialId,
                                              DepartmentId,
                                              row.DepartmentCurator,
                                              PostId,
                                              rightsToAdd.ProfileName));
                    }
                }
                // If the file had rows but none was accepted, nothing is written.
                if (addUsers.Count == 0)
                {
                    return 0;
                }
                // All accepted users are inserted in one call. The returned count is the number of
                // accepted rows, not the number of rows in the file.
                await _repositoryManager.UserRepository.AddAsync(addUsers);
                return addUsers.Count();

            }
            catch (Exception ex)
            {
                // This entry is logged without the user name, although one is available.
                await _repositoryManager.SystemLogRepository.AddAsync(
                    SubSystemType.Administration,
                    OperationType.Create,
                    DebugLevel.INFO,
                    $"Создание новых пользователей путем импорта из файла",
                    ex);
                throw;
            }
        }
    }
}
