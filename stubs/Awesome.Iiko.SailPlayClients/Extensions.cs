// Stand-in for the SailPlay client library (Awesome.Iiko.SailPlayClients): Guid and SKU list extensions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Awesome.Iiko.SailPlayClients.Extensions
{
    /// <summary>Conversions used when building carts and reading attributes.</summary>
    public static class SailPlayExtensions
    {
        /// <summary>The first four bytes of the Guid as an int.</summary>
        public static int ToInt32(this Guid value)
        {
            return BitConverter.ToInt32(value.ToByteArray(), 0);
        }

        /// <summary>The SKUs of a list separated by ',', ';' or white space.</summary>
        public static IEnumerable<string> GetSkus(this string value)
        {
            return Regex.Split(value, @"[,;\s]+")
                .Where(item => item.Length > 0)
                .ToList();
        }
    }
}
