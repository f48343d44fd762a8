using System;
using System.Runtime.Serialization;

namespace ZalriTra.Kamui.Exceptions
{
    /// <summary>
    /// The root of the scheduler's own exceptions.
    /// </summary>
    [Serializable]
    public class KamuiException : Exception
    {
        public KamuiException(string message) : base(message) { }

        public KamuiException(string message, Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// 逆シリアル化使用。
        /// </summary>
        protected KamuiException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
