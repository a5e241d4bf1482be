/*
 * A single background worker takes queued units of work off a shared queue and runs them one at a
 * time. It posts results and progress on/off changes back to the synchronization context captured
 * when the instance was first created. The first read of Instance creates the object, captures an
 * AsyncOperation and starts ThreadProc through BeginInvoke. Callers Enqueue jobs, and the loop
 * dequeues each one under the queue's SyncRoot lock and hands it to KickMeOff with the current
 * dispatcher. The dispatcher field is filled only once a ScavInitialization job has run; until
 * then jobs receive null. A Termination job only sets a flag, and the loop exits once the queue is
 * empty.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using SelveVia.FileMind.MetaLibs.PluginHandling;
using SelveVia.MetaScope.Library;
using SelveVia.QuickFix.Etc;

namespace SelveVia.FileMind.MetaLibs.Concurrency
{
	public class MetadataThread
	{
		/// <summary>
		/// Delegate type used only to start ThreadProc on a thread-pool thread through BeginInvoke.
		/// </summary>
		public delegate void AsyncOperationInvoker(AsyncOperation operation);
		/// <summary>
		/// Shared by Enqueue callers and the worker thread; each Enqueue, Dequeue and Clear takes
		/// the lock on its ICollection.SyncRoot.
		/// </summary>
		private readonly Queue<UnitOfWork> m_queUnitsOfWork = new Queue<UnitOfWork>();

		/// <summary>
		/// Progress handlers get an AsyncMetadataResult whose m_data is a bool telling whether work
		/// is in progress.
		/// </summary>
		private MetadataThreadResultDelegate m_updateProgressHandlers = null;  // event delegate
		public event MetadataThreadResultDelegate m_evUpdateProgress
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { m_updateProgressHandlers += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { m_updateProgressHandlers -= value; }
		}

		/// <summary>
		/// Polled on every loop pass; while it is null, as it is before the first caller assigns
		/// it, no interruption is asked for.
		/// </summary>
		public UserAbandonedLongTimeOperation m_delCheckUserInterruption = null;

		private static MetadataThread m_gInstance = null;
		/// <summary>
		/// Set by StopThread but checked only when the queue is empty, so jobs already queued still
		/// run before the loop ends.
		/// </summary>
		private bool m_bThreadShouldStop = false;
		/// <summary>
		/// Last progress state that was posted, so UpdateProgressBar posts only when the state
		/// changes.
		/// </summary>
		private bool m_bProgressIsOn = false;
		private AsyncOperation m_AsyncOper = null;
		/// <summary>
		/// Null until the callback of a ScavInitialization job stores the dispatcher it produced.
		/// </summary>
		private ScavengerDispatcher m_ScavengerDispatcher = null;

		private MetadataThread()
		{
		}

		private AsyncOperation AsyncOper
		{
			set { m_AsyncOper = value; }
		}

		public static MetadataThread Instance
		{
			get
			{
				// CreateOperation captures the current SynchronizationContext, so every posted
				// callback later runs on the context of whichever thread first read Instance.
				if (m_gInstance == null)
				{
					m_gInstance = new MetadataThread();
					AsyncOperation asyncOper = AsyncOperationManager.CreateOperation(null);
					m_gInstance.SpawnThread(asyncOper);
				}

				return m_gInstance;
			}
		}

		public void Enqueue(Object todoObject, EUnitOfWorkType typeOfWork, MetadataThreadResultDelegate callback)
		{
			lock (((System.Collections.ICollection)m_queUnitsOfWork).SyncRoot)
			{
				m_queUnitsOfWork.Enqueue(new UnitOfWork(todoObject, typeOfWork, callback));
			}
		}

		private void ThreadProc(AsyncOperation asyncOper)
		{
			NLogger.Instance.WriteInfoMessage("Metadata Thread is starting....");
			this.AsyncOper = asyncOper;
			try
			{
				while (true)
				{
					// Yields the rest of the time slice on each pass.
					Thread.Sleep(0);
					UnitOfWork uow;

					// Check if user wants to abandon long lasting concurrent operation
					if (m_delCheckUserInterruption != null && m_delCheckUserInterruption())
					{
						lock (((System.Collections.ICollection)m_queUnitsOfWork).SyncRoot)
						{
							// Discards every pending job, a queued Termination included.
							m_queUnitsOfWork.Clear();
						}
						Thread.Sleep(1000);
					}

					// If no work just short nap and continue main loop
					if (m_queUnitsOfWork.Count == 0)
					{
						// The stop flag is honoured only here, once nothing is left to do.
						if (m_bThreadShouldStop)
							break;
						// While idle, this posts "off" once and then does nothing on later passes.
						UpdateProgressBar(false);
						Thread.Sleep(1000);
						continue;
					}

					// Otherwise do the other works
					lock (((System.Collections.ICollection)m_queUnitsOfWork).SyncRoot)
					{
						uow = m_queUnitsOfWork.Dequeue();
					}
					UpdateProgressBar(true);

					switch (uow.TypeOfWork)
					{
						case EUnitOfWorkType.ScavInitialization:
							// The caller's callback is replaced so the initialized dispatcher
							// lands in m_ScavengerDispatcher before the next job is dequeued.
							uow.CallbackFunc = new MetadataThreadResultDelegate(ScavengerDispatcheInitialized);
							uow.KickMeOff(m_ScavengerDispatcher);
							break;

						case EUnitOfWorkType.Termination:
							// Only raises the flag; the loop keeps running until the queue drains.
							StopThread();
							break;

						default:
							// KickMeOff acts only on ScavInitialization and MetadataScrub, so any
							// other type is dequeued and dropped without effect.
							uow.KickMeOff(m_ScavengerDispatcher);
							break;
					}
				}
			}
			catch (ThreadAbortException)
			{
				// Everything was canceled by the other thread
			}

		}

		private void ScavengerDispatcheInitialized(AsyncMetadataResult res)
		{
			m_ScavengerDispatcher = (ScavengerDispatcher)res.m_data;
		}

		private void SpawnThread(AsyncOperation parentAsyncOperation)
		{
			m_bThreadShouldStop = false;
			AsyncOperationInvoker threadProc = m_gInstance.ThreadProc;
			// No completion callback or state is passed, and EndInvoke is never called; ThreadProc
			// runs until its loop breaks.
			threadProc.BeginInvoke(parentAsyncOperation, null, null);
		}

		private void StopThread()
		{
			NLogger.Instance.WriteInfoMessage("Metadata Thread is finishing....");
			m_bThreadShouldStop = true;
		}

		public void InvokeCallbackInOriginalSyncContext(MetadataThreadResultDelegate callback, AsyncMetadataResult asyncResult)
		{
			SendOrPostCallback callbackOperation = delegate
			{
				callback(asyncResult);
			};

			// Post is asynchronous, so the callback runs later on the captured context. It relies
			// on m_AsyncOper, which ThreadProc stores as it starts.
			m_AsyncOper.Post(callbackOperation, null);
		}

		/// <summary>
		/// Example: the first job after an idle spell posts true once, and the next empty-queue
		/// pass posts false once. With no handlers attached, nothing is posted and the state is not
		/// tracked.
		/// </summary>
		private void UpdateProgressBar(bool Active)
		{
			if (m_updateProgressHandlers == null)
				return;

			if (m_bProgressIsOn == Active)
				return;

			InvokeCallbackInOriginalSyncContext(m_updateProgressHandlers, new AsyncMetadataResult(0, null, Active));
			m_bProgressIsOn = Active;

		}
	}

	/// <summary>
	/// Carries a unit's ID, a file name and an optional payload: a bool for scrub results and
	/// progress (ID 0), or the dispatcher after initialization.
	/// </summary>
	public class AsyncMetadataResult
	{
		public AsyncMetadataResult(int uofID, string fileName)
		{
			this.m_iUOF_ID = uofID;
			this.m_sFileName = fileName;
		}

		public AsyncMetadataResult(int uofID, string fileName, object data)
		{
			this.m_iUOF_ID = uofID;
			this.m_sFileName = fileName;
			this.m_data = data;
		}
		public object m_data = null;
		public int m_iUOF_ID;
		public string m_sFileName;
	}
	class UnitOfWork
	{
		public UnitOfWork(object todoObject, EUnitOfWorkType type, MetadataThreadResultDelegate callback)
		{
			m_todoObject = todoObject;
			m_typeOfWork = type;
			CallbackFunc = callback;
		}

		private EUnitOfWorkType m_typeOfWork;
		private Object m_todoObject;
		public EUnitOfWorkType TypeOfWork
		{
			get { return m_typeOfWork; }
		}

		/// <summary>
		/// Derived from the object's hash code rather than stored.
		/// </summary>
		public int ID
		{
			get { return this.GetHashCode(); }
		}

		private MetadataThreadResultDelegate m_callbackFunc = null;
		public MetadataThreadResultDelegate CallbackFunc
		{
			get { return m_callbackFunc; }
			set { m_callbackFunc = value; }
		}

		/// <summary>
		/// A job that throws is logged here, so the worker thread goes on with the next one.
		/// </summary>
		public void KickMeOff(ScavengerDispatcher scavengerDispatcher)
		{
			try
			{
				switch (TypeOfWork)
				{
					case EUnitOfWorkType.ScavInitialization:
						InitializeScavenger(scavengerDispatcher);
						break;

					case EUnitOfWorkType.MetadataScrub:
						ScrubMetadata(scavengerDispatcher);
						break;
				}
			}
			catch (Exception e)
			{
				NLogger.Instance.WriteErrorMessage(
					String.Format("{0} failed <{1}>\r\n Stack trace: {2}", TypeOfWork, e.Message, e.StackTrace));
			}
		}

		public void InitializeScavenger(ScavengerDispatcher scavengerDispatcher)
		{
			try
			{
				var ScavenPlugs = ScavengerDispatcher.Instance.ScavengerPlugins;
				// Called directly on the worker thread, not posted, so the dispatcher field is set
				// synchronously.
				if (m_callbackFunc != null)
					m_callbackFunc(
						new AsyncMetadataResult(this.ID, null, ScavengerDispatcher.Instance));
			}
			catch (System.IO.FileNotFoundException e)
			{
				NLogger.Instance.WriteErrorMessage(
					String.Format("Scavenger initialize exception <{0}>\r\n Stack trace: {1}", 
					e.Message, e.StackTrace));
				// Rethrown after logging; KickMeOff catches it, so the worker goes on with the next job.
				throw;
			}
		}

		public void ScrubMetadata(ScavengerDispatcher scavengerDispatcher)
		{
			// The payload must be an AsyncMetadataResult carrying the file name; any other object
			// makes the cast throw, which KickMeOff logs.
			AsyncMetadataResult inData = (AsyncMetadataResult)m_todoObject;

			// When the setting is on, a backup copy is made before the scrub changes the file.
			if (SelveVia.QuickFix.Properties.Settings.Default.SaveOriginalFile)
			{
				SelveVia.FileMind.MetaLibs.Etc.Utilities.SaveOriginalFile(inData.m_sFileName);
			}

			bool bScrubResult = scavengerDispatcher.ScrubMetadata(new MetadataSource(inData.m_sFileName));

			// The bool outcome of the scrub is posted back to the original context, tagged with
			// this unit's ID.
			if (CallbackFunc != null)
				MetadataThread.Instance.InvokeCallbackInOriginalSyncContext(CallbackFunc,
																	new AsyncMetadataResult(ID, inData.m_sFileName, bScrubResult));
		}

	}
}
