using WE.Domain.Interfaces.Repositories.Manager;
using WE.Services.Interfaces.Business;
using WE.Services.Contracts;
using WE.Services.Interfaces.Notifications;
using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Common.Extensions;
using WE.Common.Loggers;
using WE.Common.Geo;
using WE.Common.Workers;
using WE.Common.Converters;

namespace WE.Services
{
    /// <summary>
    /// Сервис управления группами репетиторства
    /// </summary>
    internal sealed partial class TutoringService : ITutoringService
    {
    }
}
