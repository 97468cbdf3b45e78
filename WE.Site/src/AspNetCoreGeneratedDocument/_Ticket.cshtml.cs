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
    // Registered under /Views/Dialogs/_Ticket.cshtml by the Identifier metadata. The model is
    // dynamic and never read.
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Dialogs/_Ticket.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_Dialogs__Ticket : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    #nullable disable
    {
        #pragma warning disable 1998
        /// <summary>
        /// Has no await, hence the 1998 suppression, and it finishes synchronously.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            // num is required, and the browser accepts only whole numbers from 1 to 100000, so 0
            // or 2.5 blocks submission. The hidden programId has no value in this markup. Clicking
            // the empty label toggles the alertUser checkbox through its for attribute.
            WriteLiteral("<div class=\'container-fluid\'>\r\n    <input type=\"hidden\" name=\'programId\' readonly />\r\n    <div class=\'row\'>\r\n        <div class=\'col-md-12 form-group\'>\r\n            <label class=\'m-0\'>Номер:</label>\r\n            <input type=\'number\' min=\'1\' max=\'100000\' step=\"1\" name=\'num\' class=\'form-control form-control-sm js-num\' required>\r\n            <small class=\'form-text text-muted\'>Мин. 1, макс. 100000</small>\r\n        </div>\r\n        <div class=\"col-12 col-md-6 form-group align-self-center\">\r\n            <input type=\"checkbox\" id=\"alertUser\" name=\"notify\" />\r\n            <label for=\"alertUser\" title=\"Уведомить пользователей об изменениях\"></label> - Уведомить пользователей об изменениях\r\n        </div>\r\n    </div>\r\n</div>");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Filled by the framework through RazorInject; the literal markup does not use it.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        /// <summary>
        /// Injected URL helper, not used by this view.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        /// <summary>
        /// Injected view-component helper, not called here.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        /// <summary>
        /// Injected JSON helper, unused by the static output.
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
