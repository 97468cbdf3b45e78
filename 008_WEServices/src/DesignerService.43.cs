using System.Linq.Expressions;
using WE.Domain.Core.Entities;
using WE.Domain.Interfaces.Repositories;
using WE.Domain.Interfaces.Repositories.Business;
using WE.Services.Contracts.Models.Designer;
using WE.Services.ICorporateReferenceInteraction.Interfaces;
using WE.Services.Interfaces.Business;

namespace WE.Services
{
    internal sealed partial class DesignerService : IDesignerService
    {
    }
}
