// Makes the compiled dialogs findable by MVC under the paths their identifiers name.
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Dialogs__TestingRegulation), @"mvc.1.0.view", @"/Views/Dialogs/_TestingRegulation.cshtml")]
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Dialogs__Ticket), @"mvc.1.0.view", @"/Views/Dialogs/_Ticket.cshtml")]
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Dialogs__TrainingAdditionMenu), @"mvc.1.0.view", @"/Views/Dialogs/_TrainingAdditionMenu.cshtml")]
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Dialogs__TrainingOption), @"mvc.1.0.view", @"/Views/Dialogs/_TrainingOption.cshtml")]
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Dialogs__User), @"mvc.1.0.view", @"/Views/Dialogs/_User.cshtml")]
