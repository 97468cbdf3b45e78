namespace WE.Services;

using System;
using System.Linq;
using WE.Services.Interfaces.Business;
using Domain.Core.Entities;

/// <inheritdoc cref="IDesignerService" />
internal sealed partial class DesignerService : IDesignerService
{
    /// <summary>
    /// Сортировка модулей по наименованию регламента программы.
    /// </summary>
    private static readonly Func<IQueryable<ProgramModule>, IOrderedQueryable<ProgramModule>> OrderByTestingRegulation =
        query => query.OrderBy(m => m.Program.TestingRegulation.Name);

    /// <summary>
    /// Сортировка модулей по наименованию подразделения программы.
    /// </summary>
    private static readonly Func<IQueryable<ProgramModule>, IOrderedQueryable<ProgramModule>> OrderByDepartment =
        query => query.OrderBy(m => m.Program.Department.Name);

    /// <summary>
    /// Сортировка модулей по наименованию филиала программы.
    /// </summary>
    private static readonly Func<IQueryable<ProgramModule>, IOrderedQueryable<ProgramModule>> OrderByFilial =
        query => query.OrderBy(m => m.Program.Filial.Name);

    /// <summary>
    /// Сортировка модулей по признаку внутренней программы.
    /// </summary>
    private static readonly Func<IQueryable<ProgramModule>, IOrderedQueryable<ProgramModule>> OrderByInternal =
        query => query.OrderBy(m => m.Program.Internal);

    /// <summary>
    /// Сортировка модулей по признаку отображения протокола программы.
    /// </summary>
    private static readonly Func<IQueryable<ProgramModule>, IOrderedQueryable<ProgramModule>> OrderByShowProtocol =
        query => query.OrderBy(m => m.Program.ShowProtocol);

    /// <summary>
    /// Сортировка модулей по признаку включения программы в общий контроль.
    /// </summary>
    private static readonly Func<IQueryable<ProgramModule>, IOrderedQueryable<ProgramModule>> OrderByIncludeInControlAll =
        query => query.OrderBy(m => m.Program.IncludeInControlAll);

    /// <summary>
    /// Сортировка модулей по доступности программы для обучения.
    /// </summary>
    private static readonly Func<IQueryable<ProgramModule>, IOrderedQueryable<ProgramModule>> OrderByAvailableForLearning =
        query => query.OrderBy(m => m.Program.AvailableForLearning);

    /// <summary>
    /// Сортировка модулей по количеству модулей программы.
    /// </summary>
    private static readonly Func<IQueryable<ProgramModule>, IOrderedQueryable<ProgramModule>> OrderByModulesCount =
        query => query.OrderBy(m => m.Program.Modules.Count());

    /// <summary>
    /// Сортировка модулей по количеству тикетов программы.
    /// </summary>
    private static readonly Func<IQueryable<ProgramModule>, IOrderedQueryable<ProgramModule>> OrderByTicketsCount =
        query => query.OrderBy(m => m.Program.Tickets.Count());

    /// <summary>
    /// Сортировка модулей по пользователю, внесшему изменения.
    /// </summary>
    private static readonly Func<IQueryable<ProgramModule>, IOrderedQueryable<ProgramModule>> OrderByUserHasChanged =
        query => query.OrderBy(m => m.UserHasChanged);

    /// <summary>
    /// Сортировка модулей по дате изменения.
    /// </summary>
    private static readonly Func<IQueryable<ProgramModule>, IOrderedQueryable<ProgramModule>> OrderByDateOfChange =
        query => query.OrderBy(m => m.DateOfChange);

    /// <summary>
    /// Сортировка модулей по номеру программы в обратном порядке.
    /// </summary>
    private static readonly Func<IQueryable<ProgramModule>, IOrderedQueryable<ProgramModule>> OrderByNumDescending =
        query => query.OrderByDescending(m => m.Program.Num);

    /// <summary>
    /// Сортировка модулей по наименованию программы в обратном порядке.
    /// </summary>
    private static readonly Func<IQueryable<ProgramModule>, IOrderedQueryable<ProgramModule>> OrderByNameDescending =
        query => query.OrderByDescending(m => m.Program.Name);

    /// <summary>
    /// Сортировка модулей по наименованию регламента программы в обратном порядке.
    /// </summary>
    private static readonly Func<IQueryable<ProgramModule>, IOrderedQueryable<ProgramModule>> OrderByTestingRegulationDescending =
        query => query.OrderByDescending(m => m.Program.TestingRegulation.Name);

    /// <summary>
    /// Сортировка модулей по наименованию подразделения программы в обратном порядке.
    /// </summary>
    private static readonly Func<IQueryable<ProgramModule>, IOrderedQueryable<ProgramModule>> OrderByDepartmentDescending =
        query => query.OrderByDescending(m => m.Program.Department.Name);

    /// <summary>
    /// Сортировка модулей по наименованию филиала программы в обратном порядке.
    /// </summary>
    private static readonly Func<IQueryable<ProgramModule>, IOrderedQueryable<ProgramModule>> OrderByFilialDescending =
        query => query.OrderByDescending(m => m.Program.Filial.Name);

    /// <summary>
    /// Сортировка модулей по признаку внутренней программы в обратном порядке.
    /// </summary>
    private static readonly Func<IQueryable<ProgramModule>, IOrderedQueryable<ProgramModule>> OrderByInternalDescending =
        query => query.OrderByDescending(m => m.Program.Internal);

    /// <summary>
    /// Сортировка модулей по признаку отображения протокола программы в обратном порядке.
    /// </summary>
    private static readonly Func<IQueryable<ProgramModule>, IOrderedQueryable<ProgramModule>> OrderByShowProtocolDescending =
        query => query.OrderByDescending(m => m.Program.ShowProtocol);

    /// <summary>
    /// Сортировка модулей по признаку включения программы в общий контроль в обратном порядке.
    /// </summary>
    private static readonly Func<IQueryable<ProgramModule>, IOrderedQueryable<ProgramModule>> OrderByIncludeInControlAllDescending =
        query => query.OrderByDescending(m => m.Program.IncludeInControlAll);
}
