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
    // The Identifier metadata maps this class to /Views/Dialogs/_TrainingOption.cshtml. The model
    // is dynamic and never read.
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Dialogs/_TrainingOption.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_Dialogs__TrainingOption : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    #nullable disable
    {
        #pragma warning disable 1998
        /// <summary>
        /// Has no await, hence the 1998 suppression, and it returns an already completed task.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            // All three numbers are required, and the browser enforces the input attributes rather
            // than the hint text. allowablePenalty takes 1 to 100 in tenths, while
            // notScriptedPenalty also allows 0, so 0 is accepted only by the second; 12.5 passes
            // both and 12.55 fails the step check. The file input has no name attribute, so
            // standard form serialization leaves it out and it is reachable only by its id. accept
            // only narrows the picker's filter to pdf, jpg, jpeg and png.
            WriteLiteral("<div class=\'container-fluid\'>\r\n    <input type=\"hidden\" name=\'trainingId\' readonly />\r\n    <div class=\'row\'>\r\n        <div class=\'col-md-4 form-group\'>\r\n            <label class=\'m-0\'>Номер:</label>\r\n            <input type=\'number\' min=\'1\' max=\'100000\' step=\"1\" name=\'num\' class=\'form-control form-control-sm js-num\' required>\r\n            <small class=\'form-text text-muted\'>мин. 1, макс. 100</small>\r\n        </div>\r\n        <div class=\'col-md-4 form-group\'>\r\n            <label class=\'m-0\'>Допустимый штраф:</label>\r\n            <input type=\'number\' min=\'1\' max=\'100\' step=\"0.1\" name=\'allowablePenalty\' class=\'form-control form-control-sm js-allowable-penalty\' required>\r\n            <small class=\'form-text text-muted\'>мин. 1, макс. 100</small>\r\n        </div>\r\n        <div class=\'col-md-4 form-group\'>\r\n            <label class=\'m-0\'>Штраф не по сценарию:</label>\r\n            <input type=\'number\' min=\'0\' max=\'100\' step=\"0.1\" name=\'notScriptedPenalty\' class=\'form-control form-control-sm js-notscripted-penalty\' requ" +
                "ired>\r\n        </div>\r\n        <div class=\'col-md-12 form-group\'>\r\n            <label for=\"fileUploader\" class=\"form-label\">Файл:</label> <label class=\"font-weight-bold\" name=\"fileName\" for=\"fileUploader\"></label>\r\n            <input accept=\".pdf,.jpg,.jpeg,.png\" type=\"file\" id=\"fileUploader\" class=\"form-control form-control-sm\">\r\n        </div> \r\n        <div class=\"col-md-6 form-group\">\r\n            <input type=\"checkbox\" id=\"alertUser\" name=\"notify\" />\r\n            <label for=\"alertUser\" title=\"Уведомить пользователей об изменениях\"></label> - Уведомить пользователей об изменениях\r\n        </div>\r\n    </div>\r\n</div>");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Set by the framework through RazorInject; none of these helpers is used by the literal
        /// output.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        /// <summary>
        /// Injected URL helper, not used when rendering.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        /// <summary>
        /// Injected view-component helper, not called here.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        /// <summary>
        /// Injected JSON helper, unused by this view.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        /// <summary>
        /// Injected HTML helper for the dynamic model, unused here.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; }
    }
}
#pragma warning restore 1591
