using WE.Domain.Interfaces.Repositories.Manager;
using WE.Services.Interfaces.Business;
using WE.Services.Contracts;
using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Common.Extensions;

namespace WE.Services
{
    /// <summary>
    /// Сервис управления группами репетиторства
    /// </summary>
    internal sealed partial class TutoringService : ITutoringService
    {
    }
}
