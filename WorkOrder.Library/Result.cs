/*
 * Carries the outcome of an operation as a success flag, an optional payload and a message.
 */
using System;
using System.Collections.Generic;

namespace WorkOrder
{
    public struct Result<T>
    {
        public readonly bool Status { get; }
        public readonly T Data { get; }
        public readonly string Message { get; }

        public Result(bool status, T data, string message)
        {
            Status = status;
            Data = data;
            Message = message;
        }

        /// <summary>
        /// This is the message-only form, and status defaults to false.
        /// </summary>
        public Result(string message, bool status = false)
        {
            Status = status;
            Data = default;
            Message = message;
        }

        /// <summary>
        /// A default payload throws here, so a successful result built this way always carries
        /// data. That means null for reference types and zero for numbers.
        /// </summary>
        public Result(T data)
        {
            if (EqualityComparer<T>.Default.Equals(data, default)) throw new NullReferenceException(nameof(data));
            Status = true;
            Data = data;
            Message = null;
        }
    }
}
