using System;

namespace WE.Domain.Core.Keys
{
    /// <summary>
    /// Зарезервированные идентификаторы для справочников.
    /// </summary>
    public sealed class ReferenceKeys
    {
        /// <summary>
        /// Классификатор областей данных.
        /// </summary>
        public sealed class DataArea
        {
            /// <summary>
            /// Идентификатор корневого элемента классификатора.
            /// </summary>
            public static readonly Guid Root = new("{000000DA-0000-0000-0000-000000000000}");

            /// <summary>
            /// Идентификатор элемента классификатора ИА.
            /// </summary>
            public static readonly Guid Ia = new("{000000DA-0000-0000-0000-000000000001}");
        }
    }
}
