/*
 * Loads one course's theory report as a single projected query: the course header and department
 * name, then each module whose component type is Theory, each module's documents, and each
 * document's questions. Entity Framework Core turns the nested Select into one query, so only the
 * projected values are read rather than whole entities.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories;

namespace WE.Infrastructure.Data.EF.Repositories
{
    internal sealed partial class CourseRepository : ReferenceFilialRepository<Program>, ICourseRepository
    {
        /// <summary>
        /// Returns null when BuildQuery, filtered to this Id, yields no course, because
        /// FirstOrDefaultAsync gives the default then.
        /// </summary>
        public async Task<QmCourseTheoryReport?> GetCourseReportAsync(Guid courseId)
        {
            // Only modules are filtered by Theory; documents and questions come unfiltered. Each
            // question's last value counts its module links that match both the current module and
            // document, so it is 0 when the question is linked only elsewhere.
            return await BuildQuery(x => x.Id == courseId)
                .Select(m => new QmCourseTheoryReport(
                    m.Id,
                    m.Num,
                    m.Name,
                    m.FilialId,
                    m.Department.Name,
                    m.Modules.Where(x => x.Module.ComponentType == ComponentType.Theory)
                        .Select(module => new QmCourseTheoryReport.QmModule(
                            module.ModuleId,
                            module.Num,
                            module.Module.Name,
                            module.Module.Documents.Select(d => new QmCourseTheoryReport.QmDocument(
                                d.DocumentId,
                                d.Document.Num,
                                d.Document.Name,
                                d.Grp,
                                d.ItemInTest,
                                d.Document.Questions.Select(q => new QmCourseTheoryReport.QmQuestion(
                                    q.Id,
                                    q.Num,
                                    q.Name,
                                    q.Modules.Where(qm => qm.ModuleId == module.ModuleId && qm.DocumentId == d.DocumentId).Count()
                                )).ToList()
                            )).ToList()
                        )).ToList()
                ))
                .FirstOrDefaultAsync();
        }
    }
}
