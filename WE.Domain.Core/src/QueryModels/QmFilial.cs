/*
 * Query model for a filial that hands its parent's id and name to the base's filial pair, so the
 * parent link is held by QmReferenceBranch. The longer constructor chains to the shorter one and
 * then sets the user, department and post counts. Built through the shorter constructor, those
 * three counts stay 0.
 */
using System;
using WE.Domain.Core.QueryModels.Base;

namespace WE.Domain.Core.QueryModels
{
    public class QmFilial : QmReferenceBranch
    {
        public readonly string GlobalId;
        public readonly string City;
        public readonly string IPAccessToTesting;
        public readonly bool IsCurrent;

        public readonly int UserCount;

        public readonly int DepartmentCount;

        public readonly int PostCount;

        /// <summary>
        /// parentId and parentName fill the base slots that the department and post models use for
        /// filialId and filialName.
        /// </summary>
        public QmFilial(Guid id, int? num, string name, string city, Guid? parentId, string parentName,
            string iPAccessToTesting, bool isCurrent, string globalId, string userHasChanged, DateTime dateOfChange)
            : base(id, num, name, parentId, parentName, userHasChanged, dateOfChange)
        {
            City = city;
            IPAccessToTesting = iPAccessToTesting;
            IsCurrent = isCurrent;
            GlobalId = globalId;
        }

        /// <summary>
        /// The this(...) call sets every descriptive field first, so this body only fills the three
        /// counters; note that departmentcount comes before postCount and userCount.
        /// </summary>
        public QmFilial(Guid id, int? num, string name, string city, Guid? parentId, string parentName,
            string iPAccessToTesting, bool isCurrent, string globalId, string userHasChanged, DateTime dateOfChange, int departmentcount, int postCount, int userCount)
            : this(id, num, name, city, parentId, parentName, iPAccessToTesting, isCurrent, globalId, userHasChanged, dateOfChange)
        {
            UserCount = userCount;
            DepartmentCount = departmentcount;
            PostCount = postCount;
        }
    }

}
