using System;
using System.Windows.Forms;
using System.Runtime.CompilerServices;


namespace SelveVia.FileMind.MetaLibs.Concurrency
{
    public enum EUnitOfWorkType
    {
        ScavInitialization, MetadataExtraction, MetadataUpdate, MetadataScrub, Termination
    }

    #region Delegate Declarations
    /// <summary>
    /// Handed the finished result of a unit of work; the shown code never raises it.
    /// </summary>
    public delegate void MetadataThreadResultDelegate(AsyncMetadataResult res);
    //Allows UI thread to cancel a time consuming operation by checking for external user actions during the operation. 
    //Execution of operation method code jumps into the delegate method. If request to abort than return true else false. 
    public delegate bool UserAbandonedLongTimeOperation();
    #endregion Delegate Declarations
}
