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
    // The Identifier metadata maps this class to /Views/Dialogs/_User.cshtml for view lookup. The
    // model is dynamic and nothing here reads it.
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Dialogs/_User.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_Dialogs__User : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    #nullable disable
    {
        #pragma warning disable 1998
        /// <summary>
        /// Contains no await, which is why warning 1998 is suppressed, and the task completes
        /// synchronously.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            // The browser enforces the input attributes, not the hint text. num accepts whole
            // numbers from 1 to 1000000, login and email stop at 256 characters and password at
            // 16. Only name and login are required. Email is a plain text input, so the browser
            // does no address format check. option-name is not a standard HTML attribute; it pairs
            // each select with another name (postName, departmentName, filialName) and has no
            // effect unless script reads it. roleValues is a multiple select, so a form submission
            // sends one roleValues entry for each chosen role.
            WriteLiteral("<div class=\'container-fluid\'>\r\n    <div class=\'row\'>\r\n        <div class=\'col-md-4 form-group\'>\r\n            <label class=\'m-0\'>Номер:</label>\r\n            <input type=\'number\' min=\'1\' max=\'1000000\' step=\"1\" name=\'num\' class=\'form-control form-control-sm js-num\'>\r\n            <small class=\'form-text text-muted\'>Мин. 1, макс. 100000</small>\r\n        </div>\r\n        <div class=\'col-md-8 form-group\'>\r\n            <label class=\'m-0\'>ФИО:</label>\r\n            <input type=\'text\' maxlength=\'256\' name=\'name\' class=\'form-control form-control-sm js-name\' required>\r\n            <small class=\'form-text text-muted\'>Обязательное поле, максимум 256 символа</small>\r\n        </div>\r\n        <div class=\'col-md-4 form-group\'>\r\n            <label class=\'m-0\'>Логин:</label>\r\n            <input type=\'text\' maxlength=\'256\' name=\'login\' class=\'form-control form-control-sm js-login\' required>\r\n            <small class=\'form-text text-muted\'>Обязательное поле, максимум 64 символа</small>\r\n        </div>\r\n        <div class=\'col-md-4 f" +
                "orm-group\'>\r\n            <label class=\'m-0\'>Пароль:</label>\r\n            <input type=\'password\' maxlength=\'16\' name=\'password\' class=\'form-control form-control-sm js-password\'>\r\n            <small class=\'form-text text-muted\'>Максимум 16 символов</small>\r\n        </div>\r\n        <div class=\'col-md-4 form-group\'>\r\n            <label class=\'m-0\'>Email:</label>\r\n            <input type=\'text\' maxlength=\'256\' name=\'email\' class=\'form-control form-control-sm js-email\'>\r\n            <small class=\'form-text text-muted\'>Максимум 128 символов</small>\r\n        </div>\r\n        <div class=\'col-md-12 form-group\'>\r\n            <label class=\'m-0\'>Должность:</label>\r\n            <select class=\'js-user-post select2\' name=\'postId\' option-name=\'postName\'></select>\r\n        </div>\r\n        <div class=\'col-md-12 form-group\'>\r\n            <label class=\'m-0\'>Подразделение:</label>\r\n            <select class=\'js-user-department select2\' name=\'departmentId\' option-name=\'departmentName\'></select>\r\n        </div>\r\n        <div class=\'c" +
                "ol-md-12 form-group\'>\r\n            <label class=\'m-0\'>Структурная единица:</label>\r\n            <select class=\'js-filial select2\' name=\'filialId\' option-name=\'filialName\'></select>\r\n        </div>\r\n        <div class=\'col-md-12 form-group\'>\r\n            <label>Роли:</label>\r\n            <select class=\'js-user-roles select2\' multiple name=\'roleValues\'></select>\r\n        </div>\r\n        <div class=\'col-md-12 form-group\'>\r\n            <input type=\"checkbox\" id=\"isDepartmentCurator\" name=\"departmentCurator\" />\r\n            <label for=\"isDepartmentCurator\" title=\"Проверяющий\"></label> - Проверяющий\r\n        </div>\r\n    </div>\r\n</div>");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Set by the framework through RazorInject when the page is activated, and the private
        /// setter keeps other code from replacing it. The literal markup uses none of these
        /// helpers.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        /// <summary>
        /// Injected URL helper, not used when rendering this view.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        /// <summary>
        /// Injected view-component helper, never called here.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        /// <summary>
        /// Injected JSON helper; no data is serialized into this page.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        /// <summary>
        /// Injected HTML helper typed to the dynamic model, unused by the static output.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; }
    }
}
#pragma warning restore 1591
