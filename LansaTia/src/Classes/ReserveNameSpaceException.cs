/*
 * Exception type that carries only a message and adds no fields or behavior of its own.
 */
using System;

namespace LansaTia.Classes
{
    public class ReserveNameSpaceException : Exception
    {
        public ReserveNameSpaceException(string message) : base(message)
        {
        }
    }
}
