/*
 * Extends byte arrays with a text form listing each byte's decimal value separated by single
 * spaces, e.g. {1, 255} gives "1 255"; an empty array gives "".
 */
using System;
using ICSharpCode.SharpZipLib.Tar;
using WE.Common.Models;

namespace WE.Common.Extensions
{
    public static class Bytes
    {
        public static string ToStringAsByte(this byte[] b)
        {
            string tmpValue = "";
            if (b.Length == 0)
            {
                return tmpValue;
            }

            foreach (var itm in b)
            {
                tmpValue += itm.ToString() + " ";
            }
            return tmpValue.TrimEnd();
        }
    }
}
