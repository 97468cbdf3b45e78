#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line default
    #line hidden
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    #nullable restore
#line 1 "D:\src\WE\source\WE.Site\Views\_ViewImports.cshtml"
using WE.Site;

#line default
#line hidden
#nullable disable
    #nullable restore
#line 2 "D:\src\WE\source\WE.Site\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
    #nullable restore
#line 3 "D:\src\WE\source\WE.Site\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
    #nullable restore
#line 4 "D:\src\WE\source\WE.Site\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
    #nullable restore
#line 5 "D:\src\WE\source\WE.Site\Views\_ViewImports.cshtml"
using WE.Domain.Core;

#line default
#line hidden
#nullable disable
    #nullable restore
#line 6 "D:\src\WE\source\WE.Site\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Html;

#line default
#line hidden
#nullable disable
    #nullable restore
#line 7 "D:\src\WE\source\WE.Site\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
    // The Identifier metadata ties this class to the view path
    // /Views/Dialogs/_TestingRegulation.cshtml, which is what view lookup matches.
    // CreateNewOnMetadataUpdate makes hot reload swap in a new type rather than patch this one.
    // The model type is dynamic and nothing here reads Model, so any model passed in has no effect
    // on the output.
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Dialogs/_TestingRegulation.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_Dialogs__TestingRegulation : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    #nullable disable
    {
        #pragma warning disable 1998
        /// <summary>
        /// Contains no await, which is why warning 1998 is suppressed around it, and the returned
        /// task is already complete when it returns. The two WriteLiteral calls must stay in this
        /// order, because the first opens the container and row divs that the second closes.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            // The browser alone enforces these ranges. num takes whole numbers from 1 to 100000
            // and may be left empty, testTime (1 to 1000) and nextTesting (0 to 100) are required,
            // and the three thresholds take 0 to 100 in tenths, so 72.5 passes while 72.55 fails
            // the step check. The threshold blocks carry div-excellent, div-good and
            // div-satisfactorily so that each can be shown or hidden on its own. The assessment
            // block has d-none, so it is invisible yet still inside the form, and the hidden
            // filialId input starts with no value.
            WriteLiteral("<div class=\'container-fluid\'>\r\n    <input type=\"hidden\" name=\'filialId\' />\r\n    <div class=\'row\'>\r\n        <div class=\'col-md-3 form-group\'>\r\n            <label class=\'m-0\'>Номер:</label>\r\n            <input type=\'number\' min=\'1\' max=\'100000\' step=\"1\" name=\'num\' class=\'form-control form-control-sm js-num\'>\r\n            <small class=\'form-text text-muted\'>Мин. 1, макс. 100000</small>\r\n        </div>\r\n        <div class=\'col-md-9 form-group\'>\r\n            <label class=\'m-0\'>Наименование:</label>\r\n            <input type=\'text\' maxlength=\'256\' name=\'name\' class=\'form-control form-control-sm js-name\' required>\r\n            <small class=\'form-text text-muted\'>Обязательное поле, максимум 256 символов</small>\r\n        </div>\r\n        <div class=\'col-md-12 form-group\'>\r\n            <label class=\'m-0\'>Шкала оценивания знаний (умений):</label>\r\n            <select class=\'js-evaluation select2\' name=\'evaluationType\'></select>\r\n        </div>\r\n        <div class=\'col-md-4 form-group div-excellent\'>\r\n            <label cl" +
                "ass=\'m-0\'>Отлично:</label>\r\n            <input type=\'number\' min=\'0\' max=\'100\' step=\"0.1\" name=\'excellent\' class=\'form-control form-control-sm js-excellent\'>\r\n            <small class=\'form-text text-muted\'>Мин. 0, макс. 100</small>\r\n        </div>\r\n        <div class=\'col-md-4 form-group div-good\'>\r\n            <label class=\'m-0\'>Хорошо:</label>\r\n            <input type=\'number\' min=\'0\' max=\'100\' step=\"0.1\" name=\'good\' class=\'form-control form-control-sm js-good\'>\r\n            <small class=\'form-text text-muted\'>Мин. 0, макс. 100</small>\r\n        </div>\r\n        <div class=\'col-md-4 form-group div-satisfactorily\'>\r\n            <label class=\'m-0\'>Удовлетворительно:</label>\r\n            <input type=\'number\' min=\'0\' max=\'100\' step=\"0.1\" name=\'satisfactorily\' class=\'form-control form-control-sm js-satisfactorily\'>\r\n            <small class=\'form-text text-muted\'>Мин. 0, макс. 100</small>\r\n        </div>\r\n        <div class=\'col-md-8 form-group d-none\'>\r\n            <label class=\'m-0\'>Вид оценки в протоколе:</lab" +
                "el>\r\n            <select class=\'js-assessment select2\' name=\'assessmentType\'></select>\r\n        </div>\r\n        <div class=\'col-md-4 form-group\'>\r\n            <label class=\'m-0\'>Продолжительность (мин.):</label>\r\n            <input type=\'number\' min=\'1\' max=\'1000\' step=\"1\" name=\'testTime\' class=\'form-control form-control-sm js-testTime\' required>\r\n            <small class=\'form-text text-muted\'>Мин. 1, макс. 1000</small>\r\n        </div>\r\n        <div class=\'col-md-4 form-group\'>\r\n            <label class=\'m-0\'>След. контроль через (лет):</label>\r\n            <input type=\'number\' min=\'0\' max=\'100\' step=\"1\" name=\'nextTesting\' class=\'form-control form-control-sm js-nextTesting\' required>\r\n            <small class=\'form-text text-muted\'>Мин. 0, макс. 100</small>\r\n        </div>\r\n");
            // Each checkbox label is empty and tied to its box by the for attribute, so clicking
            // the label toggles the box, while the visible text follows it and the title repeats
            // it as a tooltip. Under standard form submission an unchecked box sends no key at
            // all, so an absent showHint or notify means the option is off. The commission
            // textarea stops input at 2048 characters. The last two closing tags end the final row
            // and the container opened by the first literal.
            WriteLiteral("        <div class=\'col-md-6 form-group\'>\r\n            <input type=\"checkbox\" id=\"is-hideRemainingTime\" name=\"hideRemainingTime\" />\r\n            <label for=\"is-hideRemainingTime\" title=\"Скрывать время, оставшееся до завершения контроля\"></label> - Скрывать время, оставшееся до завершения контроля\r\n        </div>\r\n        <div class=\'col-md-6 form-group\'>\r\n            <input type=\"checkbox\" id=\"is-finishIfUnsatisfactory\" name=\"finishIfUnsatisfactory\" />\r\n            <label for=\"is-finishIfUnsatisfactory\" title=\"Прервать контроль, если получен неуд. в процессе контроля\"></label> - Прервать контроль, если получен неуд. в процессе контроля\r\n        </div>\r\n    </div>\r\n    <hr class=\"mt-0\" />\r\n    <div class=\'row\'>\r\n        <div class=\'col-md-12 form-group\'>\r\n            <input type=\"checkbox\" id=\"is-showHint\" name=\"showHint\" />\r\n            <label for=\"is-showHint\" title=\"Разрешить отображение подсказки о количестве верных ответов, если это установлено в ТЗ\"></label> - Разрешить отображение подсказки о количестве" +
                " верных ответов, если это установлено в ТЗ\r\n        </div>\r\n        <div class=\'col-md-6 form-group\'>\r\n            <input type=\"checkbox\" id=\"is-notFullAnswer\" name=\"notFullAnswer\" />\r\n            <label for=\"is-notFullAnswer\" title=\"Учитывать неполные ответы на ТЗ\"></label> - Учитывать неполные ответы на ТЗ\r\n        </div>\r\n        <div class=\'col-md-6 form-group\'>\r\n            <input type=\"checkbox\" id=\"is-boostFactor\" name=\"boostFactor\" />\r\n            <label for=\"is-boostFactor\" title=\"Учитывать уровни сложности (веса) ТЗ\"></label> - Учитывать уровни сложности (веса) ТЗ\r\n        </div>\r\n    </div>\r\n    <hr class=\"mt-0\" />\r\n    <div class=\'row\'>\r\n        <div class=\'col-md-12 form-group\'>\r\n            <input type=\"checkbox\" id=\"is-setMaxPoint\" name=\"setMaxPoint\" />\r\n            <label for=\"is-setMaxPoint\" title=\"Использовать бинарную оценку практических заданий (0/Max)\"></label> - Использовать бинарную оценку практических заданий (0/Max)\r\n        </div>  \r\n        <div class=\'col-md-12 form-group\'>\r\n      " +
                "      <label class=\'m-0\'>Состав комиссии:</label>\r\n            <textarea type=\'text\' maxlength=\'2048\' name=\'commission\' class=\'form-control form-control-sm js-commission\' rows=\"4\" cols=\"20\"></textarea>\r\n        </div> \r\n        <div class=\"col-12 col-md-6 form-group align-self-center\">\r\n            <input type=\"checkbox\" id=\"is-internal\" name=\"internal\" />\r\n            <label for=\"is-internal\" title=\"Доступен только внутри области данных\"></label> - Доступен только внутри области данных\r\n        </div>\r\n        <div class=\"col-12 col-md-6 form-group align-self-center\">\r\n            <input type=\"checkbox\" id=\"alertUser\" name=\"notify\" />\r\n            <label for=\"alertUser\" title=\"Уведомить пользователей об изменениях\"></label> - Уведомить пользователей об изменениях\r\n        </div>\r\n    </div>\r\n    </div>");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Set by the framework when the page is activated because of RazorInject, and the private
        /// setter keeps other code from replacing it. ExecuteAsync writes only literals, so none of
        /// the injected helpers is used when this view renders.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        /// <summary>
        /// Route-based URL helper, injected the same way and unused by the static markup.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        /// <summary>
        /// Helper for invoking view components; injected but never called here.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        /// <summary>
        /// JSON helper for embedding serialized data in a page; no value is serialized in this
        /// view.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        /// <summary>
        /// HTML helper typed to this page's dynamic model; the literal output uses none of its
        /// methods.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; }
    }
}
#pragma warning restore 1591
