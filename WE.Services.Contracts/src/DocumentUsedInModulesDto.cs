/*
 * Lists, for one document keyed by the BaseDto id, its question count and the modules that use it.
 * Each nested DocumentModuleDto gives a module's number, name, question count and a programs
 * string. All values come from the primary constructors and stay settable.
 */
using System.ComponentModel.DataAnnotations;
using WE.Services.Contracts.Base;

namespace WE.Services.Contracts;

public sealed class DocumentUsedInModulesDto(Guid id, int? num, string name, int questionCount, IReadOnlyList<DocumentUsedInModulesDto.DocumentModuleDto> modules)
            : BaseDto(id)
{
    public int? Num { get; set; } = num;

    public string Name { get; set; } = name;

    public int QuestionCount { get; set; } = questionCount;

    public IReadOnlyList<DocumentModuleDto> Modules { get; set; } = modules;

    public class DocumentModuleDto(int? num, string name, int questionCount, string programs)
    {
        public int? Num { get; set; } = num;

        public string Name { get; set; } = name;

        public int QuestionCount { get; set; } = questionCount;

        [Display(Name = "Курсы обучения")]
        public string Programs { get; set; } = programs;
    }
}
