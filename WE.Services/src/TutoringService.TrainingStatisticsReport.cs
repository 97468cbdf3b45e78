/*
 * Builds a training statistics report file from grade statistics for the given programs and users.
 * The statistics rows are grouped by course, and each course gets a DTO. That DTO holds one row
 * per module and user, showing either a rounded percentage or a fixed "not passed" text when the
 * user has no statistic. The report generator renders these DTOs with the requested format and
 * template. Failures are logged to the system log and rethrown.
 */
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels;
using WE.Domain.Core.QueryModels.Base;
using WE.Domain.Interfaces.Repositories.Manager;
using WE.Services.Contracts;
using WE.Services.Interfaces.Business;
using WE.Services.Interfaces.Reports;

namespace WE.Services;

internal sealed partial class TutoringService : ITutoringService
{
    private async Task<FileDto> GetTrainingStatisticsReportAsync(Guid[] programIds, Guid[] userIds, string title, string format, string template)
    {
        try
        {
            var dbModules = await _repositoryManager.CourseModuleRepository.GetUsersGradeStatisticByCoursesReportData(programIds, userIds);

            // An empty user filter means every user who appears in any module's grade statistics,
            // with duplicates removed.
            if (userIds.Length == 0)
                userIds = dbModules.SelectMany(x => x.GradeStatistics.Select(i => i.Id)).Distinct().ToArray();

            var users = await _repositoryManager.UserRepository.GetUsersProfileBaseAsync(userIds);
            var courseGradeStatisticReports = new List<CourseGradeStatisticReportDto>();

            foreach (var course in dbModules.GroupBy(x => new { x.Id, x.ProgramName }))
            {
                var courseGradeStatisticReportDto = new CourseGradeStatisticReportDto(course.Key.ProgramName);

                foreach (var module in course)
                {
                    // Each user gets a row for each module, so three modules and four users give
                    // twelve rows.
                    foreach (var userName in users)
                    {
                        var userStat = module.GradeStatistics.Where(x => x.Id == userName.Id).FirstOrDefault();
                        var averageGrade = "Тест не пройден";

                        // A rating of 87.46 becomes "87.5%".
                        if (userStat != null)
                            averageGrade = $"{Math.Round(userStat.Rating, 1)}%";

                        courseGradeStatisticReportDto.ModuleStatistics.Add(new ModuleGradeStatisticReportDto(userName.ProfileName, module.ModuleName, averageGrade));
                    }
                }


                courseGradeStatisticReports.Add(courseGradeStatisticReportDto);
            }

            var content = _reportGenerator.BuildCourseGradeStatisticReport(courseGradeStatisticReports, title, format, template);
            return new FileDto("Статистика контроля", format, content);
        }
        catch (Exception exception)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.СortexCore, OperationType.Read, DebugLevel.ERROR, "Экспорт статистики контроля по учебным курсам", exception);
            // A bare throw keeps the original stack trace after logging.
            throw;
        }
    }
}
