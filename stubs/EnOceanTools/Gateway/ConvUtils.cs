// Replacement of the maker's gateway library (Firvena.Gateway), written from the calls of OneWire Tool.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Firvena.Gateway.EnOcean.Modbus.DataInterpretation
{
    public static class ConvUtils
    {
        public static List<T> GetEnumElementsFromZeroUp<T>()
        {
            return Enum.GetValues(typeof(T)).Cast<T>().OrderBy(e => Convert.ToInt64(e)).ToList();
        }

        /// <summary>A version word as "major.minor": the high byte, then the low byte.</summary>
        public static string VersionToStr(int version) => string.Format("{0}.{1}", version >> 8, version & 0xFF);
    }
}
