/*
 * A separate Exception subtype that only forwards a message, so callers can catch this case on its
 * own.
 */
using System;

namespace BudgetEng.XlsxImport {
    internal class RegionNotPresentException : Exception {
        internal RegionNotPresentException(string message) : base(message) { }
    }
}
