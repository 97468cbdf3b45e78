/*
 * Holds the data for testing one programmable option: algorithm text, allowable penalty, file
 * extension, raw file bytes and the variable list. It has no base class and no id.
 */
using System.Collections.Generic;

namespace WE.Domain.Core.QueryModels
{
    public sealed class QmProgrammableOptionTestData
    {
        public readonly string Algorithm;
        public readonly double AllowablePenalty;
        public readonly string Extension;
        /// <summary>
        /// The array reference is stored as passed, so this model and the caller share the same
        /// bytes.
        /// </summary>
        public readonly byte[] FileData;
        
        public readonly IReadOnlyList<QmProgrammableVariable> Variables;

        public QmProgrammableOptionTestData(string algorithm, double allowablePenalty, string extension,
            byte[] fileData, IReadOnlyList<QmProgrammableVariable> variables)
        {
            Algorithm = algorithm;
            AllowablePenalty = allowablePenalty;
            Extension = extension;
            FileData = fileData;
            Variables = variables;
        }
    }
}
