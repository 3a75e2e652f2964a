// Stand-in for the host's shared library (MileLio.Commons): the error the host shows to its user.
using System;

namespace MileLio.Commons.Exceptions
{
    public class BusinessException : Exception
    {
        public BusinessException(string message) : base(message) { }

        public BusinessException(string message, Exception innerException) : base(message, innerException) { }
    }
}
