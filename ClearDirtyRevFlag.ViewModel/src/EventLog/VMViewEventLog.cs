/*
 * Loads event-log data for one uid on a background worker and publishes it as AsmData. The
 * constructor builds the LoadEventLog_BP for that uid and subscribes to the handler's completion
 * event. LoadTable starts the work, and on completion the table is copied from the background
 * method and a change notification is raised so bindings reload. AsmData stays null until a load
 * completes.
 */
using ClearDirtyRevFlag.Data;
using ClearDirtyRevFlag.Logic.EventLog;
using GARVAREN.Common.BackgroundMethods;
using GARVAREN.Common.Logging;
using System.ComponentModel;
using System.Data;

namespace ClearDirtyRevFlag.ViewModel.EventLog
{
    public class VMViewEventLog : INotifyPropertyChanged
    {
        private ILogger Log
        {
            get
            {
                return AppLogger.Instance.Logger;
            }
        }
        private Localization Localizer
        {
            get
            {
                return SharedCode.Localizer;
            }
        }
        #region Fields
        /// <summary>
        /// The constructor always overwrites the initial -1.
        /// </summary>
        long asmUid = -1;
        DataTable dt;
        LoadEventLog_BP _bgp;
        #endregion Fields

        #region Properties
        public long AsmUid { get { return asmUid; } }
        public DataTable AsmData { get { return dt; } }
        public LoadEventLog_BP BGP { get { return _bgp; } }

        BackgroundMethodHandler bp;
        public BackgroundMethodHandler MyBackgroundProcessor
        {
            get
            {
                if (bp == null)
                {
                    bp = new BackgroundMethodHandler();
                }
                return bp;
            }
        }
        #endregion Properties

        #region Constructor
        public VMViewEventLog(long aUid)
        {
            asmUid = aUid;
            _bgp = new LoadEventLog_BP(asmUid);
            // Subscribed once here, so each completed run of LoadTable replaces dt with BGP's
            // latest table.
            MyBackgroundProcessor.BackgroundWorker_Completed += MyBackgroundProcessor_BackgroundWorker_Completed;
        }
        #endregion Constructor

        #region Background Load DataTable
        private void MyBackgroundProcessor_BackgroundWorker_Completed(object sender, BackgroundMethod e)
        {
            dt = BGP.AsmData;
            OnPropertyChanged("AsmData");
        }

        public void LoadTable()
        {
            MyBackgroundProcessor.StartABackgroundProcess(BGP);
        }
        #endregion Background Load DataTable

        #region INotify Property Changes
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The handler is copied to a local so that an unsubscribe between the null check and the
        /// call cannot cause a null invocation.
        /// </summary>
        internal void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion INotify Property Changes
    }
}
