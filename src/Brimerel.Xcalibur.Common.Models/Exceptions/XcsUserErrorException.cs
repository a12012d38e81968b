/*
 * Exception carrying only a message; tests expect pre-acquisition to pass it without Error.
 */
using System;

namespace Brimerel.Xcalibur.Common.Models.Exceptions
{
    public class XcsUserErrorException : Exception
    {
        public XcsUserErrorException(string message) : base(message)
        {
        }
    }
}
