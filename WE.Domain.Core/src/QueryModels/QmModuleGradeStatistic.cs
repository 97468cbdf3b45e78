/*
 * Pairs a rating with an id, and the constructor passes userId as the base id, so the identity
 * carried is the user's.
 */
using System;
using WE.Domain.Core.QueryModels.Base;

namespace WE.Domain.Core.QueryModels
{
    public sealed class QmModuleGradeStatistic : QmBase
    {
        public readonly double Rating;

        public QmModuleGradeStatistic(Guid userId, double rating) : base(userId)
        {
            Rating = rating;
        }
    }
}
