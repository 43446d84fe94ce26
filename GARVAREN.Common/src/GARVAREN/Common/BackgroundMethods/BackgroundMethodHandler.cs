/*
 * Runs a BackgroundMethod through one shared BackgroundProcessing, which gets this handler as its
 * IBackgroundWorkerHelper. StartABackgroundProcess records the method and starts the processor
 * with that method's initial values. The helper callback runs the method's DoWork against that
 * processor. The processor's completion is re-raised as BackgroundWorker_Completed, carrying the
 * most recently started method.
 */
using System;
using System.Windows.Threading;


namespace GARVAREN.Common.BackgroundMethods
{
    public class BackgroundMethodHandler : IBackgroundWorkerHelper
    {
        BackgroundMethod CurrentMethod;

        #region Members
        private BackgroundProcessing _myBackgroundProcessor;
        public BackgroundProcessing MyBackgroundProcessor
        {
            get
            {
                // Built on first access only, so the completion handler is subscribed once rather
                // than once per run.
                if (_myBackgroundProcessor == null)
                {
                    _myBackgroundProcessor = new BackgroundProcessing(this);
                    _myBackgroundProcessor.BackgroundWorker_Completed += BackgroundWorker_AllCompleted;
                }
                return _myBackgroundProcessor;
            }
        }

        #endregion

        public void StartABackgroundProcess(BackgroundMethod backmethod)
        {
            this.CurrentMethod = backmethod;
            BackgroundValues bv = CurrentMethod.GetInitialValues();

            MyBackgroundProcessor.StartProcessing(bv.title, bv.label, bv.msg, bv.totalMain, bv.labelMain, bv.totalSecondary, bv.labelSecondary);

        }

        #region IBackgroundWorkerHelper

        public void BackgroundWorker_MainWork_BackgroundThread()
        {
            CurrentMethod.DoWork(MyBackgroundProcessor);
        }

        #endregion

        #region BackgroundWorking_Completed Event
        public event EventHandler<BackgroundMethod> BackgroundWorker_Completed;
        private void BackgroundWorker_AllCompleted(object sender, System.EventArgs e)
        {
            // The local copy survives an unsubscribe that happens after the null check; with no
            // subscribers, the completion is dropped.
            var handler = BackgroundWorker_Completed;
            if (handler != null)
            {
                handler(this, CurrentMethod);
            }
        }
        #endregion
    }
}
