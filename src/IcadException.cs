/*
 * Exception carrying only a message, used to record HTTP and service-reported failures.
 */
using System;

namespace XmlMapperFatturePaServiceIcad
{
    public class IcadException : Exception
    {
        public IcadException(string message) : base(message) { }
    }
}
