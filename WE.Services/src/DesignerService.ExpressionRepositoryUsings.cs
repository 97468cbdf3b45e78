using System.Linq.Expressions;
using WE.Domain.Core.Entities;
using WE.Domain.Interfaces.Repositories;
using WE.Services.Interfaces.Business;

namespace WE.Services
{
    internal sealed partial class DesignerService : IDesignerService
    {
    }
}
