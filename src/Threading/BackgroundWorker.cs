/*
 * Runs a DoWork handler on a dedicated thread, supervised by a second monitor thread. The monitor
 * reports progress 0, starts the worker, and polls every 100 ms until it ends. It then reports
 * 100, clears the busy flag and raises RunWorkerCompleted with the same DoWorkEventArgs the
 * handler received. Cancellation is cooperative: CancelAsync only sets a flag that the handler
 * must poll. Nested progress is tracked in a chain of LocalProgress nodes keyed by the calling
 * method's name, and their combined fraction is pushed through Progress and ProgressChanged.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.ComponentModel;
using Beldavia.Event;

namespace Beldavia.Threading {

    public class BackgroundWorker : Component, IMessageBroker {

        #region Dependent Variables

        private Thread MonitorThread;
        private Thread WorkerThread;

        #endregion

        #region Private Data

        private bool _cancellationPending = false;
        private bool _workerSupportsCancellation = true;
        private bool _workerReportsProgress;
        private int _progress;
        private ThreadPriority _priority = ThreadPriority.Normal;
        private bool _isWorking;

        #endregion

        #region Public Properties

        public bool CancellationPending {
            // False whenever WorkerSupportsCancellation is off, even if the flag was set earlier.
            get { return this.WorkerSupportsCancellation && _cancellationPending; }
        }

        [DefaultValue(true)]
        public bool WorkerSupportsCancellation {
            get { return _workerSupportsCancellation; }
            set { _workerSupportsCancellation = value; }
        }

        [DefaultValue(false)]
        public bool WorkerReportsProgress {
            get { return _workerReportsProgress; }
            set { _workerReportsProgress = value; }
        }

        public int Progress {
            get {
                return _progress;
            }
            set {
                // Only a change raises the event, and OnProgressChanged also requires
                // WorkerReportsProgress, so repeated equal reports are silent.
                if (_progress != value) {
                    _progress = value;
                    OnProgressChanged(new ProgressChangedEventArgs(_progress));
                }
            }
        }

        public bool IsWorking {
            get { return _isWorking; }
        }

        public ThreadPriority Priority {
            get { return _priority; }
            set {
                _priority = value;
                // Before the worker exists, the value is only stored; StartMonitor applies it when
                // it creates the thread.
                if (WorkerThread != null && WorkerThread.IsAlive)
                    WorkerThread.Priority = value;
            }
        }

        #endregion

        #region Public Members

        #region Running

        public void RunWorkerAsync() {

            // The unlocked check is a quick exit. The second check inside the lock stops two
            // callers from both starting a run.
            if (IsWorking)
                return;

            lock (this) {

                if (IsWorking)
                    return;

                _isWorking = true;
                // Clearing the flag stops a cancel request from an earlier run from cancelling
                // this one.
                _cancellationPending = false;

                // StartMonitor clears MonitorThread and _isWorking under this same lock when a run
                // ends.
                if (MonitorThread == null || !MonitorThread.IsAlive) {
                    MonitorThread = new Thread(new ThreadStart(StartMonitor));
                    MonitorThread.Start();
                }

            }

        }

        private void StartMonitor() {

            if (WorkerThread == null || !WorkerThread.IsAlive) {
                WorkerThread = new Thread(new ThreadStart(StartWorker));
                WorkerThread.Priority = this.Priority;
                // Progress is forced to 0 before the work and to 100 after it, so listeners see
                // both ends even if the handler reports nothing.
                ReportProgress(0);
                WorkerThread.Start();
                // Polling on IsAlive means completion is noticed up to 100 ms late.
                while (WorkerThread.IsAlive)
                    Thread.Sleep(100);
                ReportProgress(100);
                // IsWorking turns false before RunWorkerCompleted is raised, so a completion
                // handler can start a new run.
                lock (this) {
                    MonitorThread = null;
                    _isWorking = false;
                }
                OnRunWorkerCompleted(new RunWorkerCompletedEventArgs(_doWorkEventArgs));
            }

        }

        /// <summary>
        /// Written by the worker thread and read by the monitor only after the worker has stopped.
        /// It carries whatever the handler set on it into the completion event.
        /// </summary>
        private DoWorkEventArgs _doWorkEventArgs;

        private void StartWorker() {
            DoWorkEventArgs e = new DoWorkEventArgs();
            _doWorkEventArgs = e;
            try {
                // Invoked directly on the worker thread, unlike most other events, which go
                // through DelegateUtil.InvokeDelegate.
                OnDoWork(e);
            }
            catch (Exception x) {
                ExceptionEventArgs xe = new ExceptionEventArgs(x);
                OnExceptionOccurred(xe);
                // An exception marked Handled is swallowed and the run completes as usual.
                // Otherwise it is rethrown on the worker thread, where nothing in this class
                // catches it.
                if (!xe.Handled)
                    throw;
            }
        }

        #endregion

        #region Cancel

        public void CancelAsync() {

            if (!WorkerSupportsCancellation)
                return;

            // Only raises the flag; the DoWork handler must read CancellationPending and stop by
            // itself.
            _cancellationPending = true;

        }

        #endregion

        #region Progress

        public void ReportProgress(int i) {
            Progress = i;
        }

        #region Local Progress

        public void SetLocalProgressMax(int max) {
            // Each local-progress call finds its node from the name of the method that called into
            // this class, so each calling method works on its own level.
            LocalProgress lp = LocalProgress.GetLocalProgress(ref _localProgress);
            lp.Max = max;
        }

        public void SetLocalProgress(int i) {
            LocalProgress lp = LocalProgress.GetLocalProgress(ref _localProgress);
            // The value reported is the overall percentage of the whole chain, not this level's
            // count.
            ReportProgress(lp.SetLocalProgress(i));
        }

        public void StepLocalProgress() {
            LocalProgress lp = LocalProgress.GetLocalProgress(ref _localProgress);
            ReportProgress(lp.AdvanceLocalProgress());
        }

        public void SetLocalProgressStepValue(int step) {
            LocalProgress lp = LocalProgress.GetLocalProgress(ref _localProgress);
            lp.SetCurrentStepValue(step);
        }

        public void SetLocalProgessStepEndValue(int end) {
            LocalProgress lp = LocalProgress.GetLocalProgress(ref _localProgress);
            lp.SetLocalProgessStepEndValue(end);
        }

        /// <summary>
        /// This one excepts worker thread from progress counting.
        /// </summary>
        public void ClearLocalProgress() {
            // Drops the whole chain, so the next local-progress call starts a new root named after
            // its caller.
            _localProgress = null;
        }

        /// <summary>
        /// This one just returns current progress value.
        /// </summary>
        public int GetProgress() {
            LocalProgress lp = _localProgress;
            // Computed from the chain rather than read from Progress; it is 0 when no chain
            // exists.
            return lp == null ? 0 : lp.CalculateOverallProgress();
        }

        private LocalProgress _localProgress;

        /// <summary>
        /// One level of nested progress: Current out of Max units at this level. StepValue is the
        /// fraction of this level that its single child level spans.
        /// </summary>
        private class LocalProgress {

            private string _name;
            private int _max = 100;
            private int _current;
            private double _stepValue = 0.01;

            private LocalProgress _parentProgress;
            public LocalProgress ChildProgress;

            public string Name {
                get { return _name; }
            }

            public int Max {
                get {
                    return _max;
                }
                set {
                    // Values of zero or below are ignored, which keeps Max above zero for the
                    // divisions in SetCurrentStepValue and CalculateProgress.
                    if (value <= 0)
                        return;
                    if (_max != value) {
                        _max = value;
                        // A new Max resets the child's span to one unit.
                        SetCurrentStepValue(1);
                    }
                }
            }

            private int Current {
                get { return _current; }
                set {
                    _current = value;
                    // Moving this level discards the child chain, since that progress belonged to
                    // the previous unit.
                    ChildProgress = null;
                }
            }

            public int LocalValue {
                get { return _current; }
            }

            private double StepValue {
                get { return _stepValue; }
            }

            public LocalProgress ParentProgress {
                get { return _parentProgress; }
            }

            public LocalProgress TopProgress {
                get {
                    if (ParentProgress == null)
                        return this;
                    return ParentProgress.TopProgress;
                }
            }

            // CTors

            private LocalProgress(LocalProgress parentProgress, string name) {

                if (name == null)
                    throw new ArgumentNullException("name");
                _parentProgress = parentProgress;
                _name = name;

            }

            private LocalProgress GetChildProgress(string name) {

                // The lookup walks down the single-child chain from this node. A matching name
                // returns the existing node; otherwise a new node is appended at the end of the
                // chain.
                if (Name.Equals(name))
                    return this;

                LocalProgress lpTmp = ChildProgress;
                LocalProgress lp = this;
                while (lpTmp != null) {
                    if (lpTmp.Name.Equals(name))
                        return lpTmp;
                    lp = lpTmp;
                    lpTmp = lpTmp.ChildProgress;
                }

                lp.ChildProgress = new LocalProgress(lp, name);

                return lp.ChildProgress;

            }

            // Progress Changing

            public int SetLocalProgress(int i) {

                // Every set resets the child span to one unit, so SetLocalProgressStepValue has to
                // be called after setting the local value, not before.
                SetCurrentStepValue(1);

                // Clamped to the range 0..Max; for example, with Max 10, i = 12 stores 10.
                if (i > Max) i = Max;
                if (i < 0) i = 0;
                Current = i;

                return CalculateOverallProgress();

            }

            public int AdvanceLocalProgress() {

                int newCur = LocalValue + 1;

                return SetLocalProgress(newCur);

            }

            public void SetCurrentStepValue(int step) {
                // Step is capped at the remaining units, then raised to at least 1. With Max 10
                // and Current 3, step 5 gives 0.5 and step 20 is capped to 7, giving 0.7.
                if (step > Max - Current)
                    step = Max - Current;
                if (step < 1)
                    step = 1;
                _stepValue = (1.0 * step) / Max;
            }

            public static LocalProgress GetLocalProgress(ref LocalProgress progress) {

                StackTrace st = new StackTrace();
                // Frame 0 is this method and frame 1 is the BackgroundWorker method that called
                // it, so frame 2 is that method's caller. Its name keys the node.
                StackFrame frame = st.GetFrame(2);
                string callerName = frame.GetMethod().Name;

                if (progress == null) {
                    progress = new LocalProgress(null, callerName);
                    return progress;
                }

                return progress.GetChildProgress(callerName);

            }

            // Calculation

            public int CalculateOverallProgress() {
                // Always starts from the root, so the figure covers the whole chain whichever node
                // asks.
                return TopProgress.CalculateProgress();
            }

            /// <summary>
            /// Each level adds Current/Max, scaled by the product of the StepValues above it. For
            /// example, a root at 3 of 10 with step 1 (0.1) and a child at 2 of 4 give 0.3 + 0.1 *
            /// 0.5 = 0.35, which returns 35.
            /// </summary>
            int CalculateProgress() {

                double factor = 1;
                double progress = 0;
                LocalProgress lp = this;
                while (lp != null) {

                    progress += factor * lp.Current / lp.Max;

                    // A finished level ignores its children, which would otherwise push the sum
                    // past this level's share.
                    if (lp.Current >= lp.Max)
                        break;

                    if (lp.ChildProgress == null)
                        break;

                    factor *= lp.StepValue;

                    lp = lp.ChildProgress;

                }

                if (progress < 0)
                    progress = 0;
                if (progress > 1)
                    progress = 1;

                // The cast truncates, so 0.359 reports 35.
                return (int)(progress * 100);

            }

            public void SetLocalProgessStepEndValue(int end) {
                // An end at or before Current sets the span to zero, so child levels add nothing.
                // Otherwise the span is end - Current units; for example, Current 3 and end 6 span
                // 3 units.
                if (end <= Current) {
                    _stepValue = 0.0;
                    return;
                }
                SetCurrentStepValue(end - Current);
            }

        }

        #endregion

        #endregion

        #region Event Messaging

        public void SendMessage(string message) {
            SendMessage(message, MessageImportance.Normal);
        }

        public void SendMessage(string message, MessageImportance importance) {
            SendMessage(message, importance, false, null);
        }

        public void SendMessage(string message, MessageImportance importance, bool endOfMessage, object argument) {
            SendMessage(new MessageEventArgs(message, importance, endOfMessage, argument));
        }

        public void SendMessage(MessageEventArgs args) {
            OnMessage(args);
        }

        public QuestionAnswer Ask(string question, QuestionAnswer possibleAnswers) {
            QuestionArgs a = new QuestionArgs(question, possibleAnswers);
            OnQuestion(a);
            // Returns whatever Answer holds once OnQuestion returns; with no Question handler,
            // that is the value QuestionArgs started with.
            return a.Answer;
        }

        #endregion

        #endregion

        #region Events

        public event DoWorkEventHandler DoWork;

        protected virtual void OnDoWork(DoWorkEventArgs e) {

            if (DoWork != null)
                DoWork(this, e);

        }

        public event ProgressChangedEventHandler ProgressChanged;

        protected virtual void OnProgressChanged(ProgressChangedEventArgs e) {
            if (WorkerReportsProgress && ProgressChanged != null)
                DelegateUtil.InvokeDelegate(ProgressChanged, this, e);
        }

        public event RunWorkerCompletedEventHandler RunWorkerCompleted;

        protected virtual void OnRunWorkerCompleted(RunWorkerCompletedEventArgs e) {

            if (RunWorkerCompleted != null)
                DelegateUtil.InvokeDelegate(RunWorkerCompleted, this, e);
        }

        #region Event Messaging

        public event MessageEventHandler Message;

        protected virtual void OnMessage(MessageEventArgs e) {
            if (Message != null)
                DelegateUtil.InvokeDelegate(Message, this, e);
        }

        public event QuestionHandler Question;

        protected virtual void OnQuestion(QuestionArgs e) {
            if (Question != null)
                DelegateUtil.InvokeDelegate(Question, this, e);
        }

        #endregion

        public event EventHandler<ExceptionEventArgs> ExceptionOccurred;

        protected virtual void OnExceptionOccurred(ExceptionEventArgs e) {
            // Raised directly, so a handler's Handled setting is visible to StartWorker as soon as
            // this returns.
            if (ExceptionOccurred != null)
                ExceptionOccurred(this, e);
        }

        #endregion

    }

}
