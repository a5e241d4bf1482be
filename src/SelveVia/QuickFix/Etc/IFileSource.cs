/*
 * Disposable source contract that extends IAbstractSource with read-only name, location and
 * existence properties.
 */
using System;

namespace SelveVia.QuickFix.Etc
{
    public interface IFileSource : SelveVia.ScavAPI.Common.IAbstractSource, IDisposable
    {
        string FileName83 { get; }
		string Location{get;}
        bool IsExists { get; }
    }
}
