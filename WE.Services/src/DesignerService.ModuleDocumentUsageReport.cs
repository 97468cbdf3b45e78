/*
 * Builds a downloadable report of library documents that are linked to learning modules. It
 * combines the caller's search and sort settings, a section filter, the requesting user's filial
 * and a module-filial condition into one query. It then loads every matching document without
 * paging, maps the results to DTOs and passes them to the report generator. Any failure is written
 * to the system log and rethrown.
 */
using System.Linq.Expressions;
using AutoMapper;
using WE.Common;
using WE.Common.Extensions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Keys;
using WE.Services.Contracts;
using WE.Services.Interfaces.Business;
using WE.Services.Mapper;

namespace WE.Services;

internal sealed partial class DesignerService : IDesignerService
{
    public async Task<FileDto> GenerateModulesUseDocumentsReportAsync(Guid? moduleFilialId, string userName, SearchTableDto search, Guid? sectionId,
        bool printTiCount, bool printProgs, string format, string template)
    {
        try
        {
            Expression<Func<Document, bool>> predicate = PredicateBuilder.True<Document>();
            Func<IQueryable<Document>, IOrderedQueryable<Document>>? order = null;

            // The user's filial feeds the search predicate, so results depend on who asks.
            var userFilialId = await _repositoryManager.UserRepository.GetFilialIdAsync(userName);
            predicate = GetDocumentSearchPredicate(search, sectionId, userFilialId);
            
            order = GetDocumentOrderPredicate(search);
            
            // With a filial given, a document must have a module in that filial; otherwise it
            // needs any module outside the root data area.
            if (moduleFilialId.HasValue)
            {               
                predicate = predicate.And(m => m.Modules.Where(m => m.Module.FilialId == moduleFilialId).Count() != 0);
            }
            else
            {
                predicate = predicate.And(m => m.Modules.Where(m => m.Module.FilialId != ReferenceKeys.DataArea.Root).Count() != 0);
            }
            
            var allDocumentsWithoutPaging = await _repositoryManager.DocumentRepository
                .DocumentsUsedInModulesReportData(predicate, order);

           var reportFile = _reportGenerator.BuildModulesUseDocumentsReportReport(ServiceMapper.Mapper.Map<IReadOnlyList<DocumentUsedInModulesDto>>(allDocumentsWithoutPaging),
               printProgs, printTiCount, format, template);

            return new FileDto("Документы учебных модулей", format, reportFile);
        }
        catch (Exception ex)
        {
            // The error is logged first, then rethrown unchanged so the caller still sees it.
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Service, OperationType.Create, DebugLevel.ERROR, "Экспорт списка учебных модулей, в которых используются документы электронной библиотеки", ex);
            throw;
        }
    }
}
