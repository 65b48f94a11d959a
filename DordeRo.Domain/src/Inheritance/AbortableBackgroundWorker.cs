/*
 * Lets a BackgroundWorker's running DoWork be stopped by aborting its thread: OnDoWork records the
 * executing thread, Abort aborts it, and the caught abort becomes a cancelled completion.
 */
using System.ComponentModel;
using System.Threading;

namespace DordeRo.Domain.Inheritance
{
    public class AbortableBackgroundWorker : BackgroundWorker
    {
        private Thread workerThread;

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            this.workerThread = Thread.CurrentThread;
            try
            {
                base.OnDoWork(e);
            }
            catch (ThreadAbortException)
            {
                // With Cancel set, RunWorkerCompleted reports Cancelled instead of an error.
                e.Cancel = true;
                Thread.ResetAbort(); // cancel ThreadAbortException
            }
            finally
            {
                // The pool thread goes back to other work; a later Abort must not reach it.
                this.workerThread = null;
            }
        }

        public void Abort()
        {
            // The field is null whenever no DoWork is running.
            if (this.workerThread != null)
            {
                this.workerThread.Abort();
                this.workerThread = null;
            }
        }
    }
}
