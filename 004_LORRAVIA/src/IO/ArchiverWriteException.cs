/*
 * Raised by save_transaction_with_backup when writing or copying back fails.
 */
using System;
namespace LORRAVIA.IO
{
    public class ArchiverWriteException : Exception
    {
        public ArchiverWriteException(string message) : base(message) { }
    }
}
