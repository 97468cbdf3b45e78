/*
 * Returns the names of every QuestionType member for a ticket, after checking that the ticket's
 * owner has Designer-level permission on it. The names are built only after that check returns.
 */
using AutoMapper;
using System.Threading.Tasks;
using CALDELIO.Services.Interfaces.Business;
using CALDELIO.Domain.Interfaces.RepositoryInterfaces.Business;
using CALDELIO.Services.Contracts;
using CALDELIO.Services.ICorporateReferenceInteraction;
using System;
using System.Collections.Generic;
using System.Linq;
using CALDELIO.Domain.Core.Entities;
using System.Linq.Expressions;
using CALDELIO.Common.Infrastructure.Exceptions;
using CALDELIO.Domain.Core;
using CALDELIO.Domain.Core.Constants;
using CALDELIO.Domain.Core.QueryModels;
using CALDELIO.Domain.Interfaces.RepositoryInterfaces.Infrastructure;

namespace CALDELIO.Services;

internal sealed partial class DesignerService : IDesignerService
{
    public async Task<EntityResponseDto<IReadOnlyList<string>>> GetQuestionTypes(Guid ticketId)
    {
        var user = await _authRepository.GetTicketOwnerWithLevel(ticketId);
        // user?.Id passes null when no owner is found, leaving that case to the permission check.
        await _permissionRepository.CheckTicketPermission(user?.Id, UserLevel.Designer, ticketId);

        // Names follow the order Enum.GetValues returns, which is by numeric value rather than
        // declaration order.
        var questionTypes = Enum
            .GetValues(typeof(QuestionType))
            .Cast<int>()
            .Select(x => ((QuestionType)x).ToString())
            .ToList()
            .AsReadOnly();

        return new EntityResponseDto<IReadOnlyList<string>>
        {
            Entity = questionTypes
        };
    }
}
