/*
 * Tests the library's BackgroundWorker: progress, message, completion and exception events, nested
 * local progress, questions answered through a dialog, and priority between runs. It also tests
 * DelegateUtil, which runs handlers on a control's thread and picks between static overloads.
 * UiHandlers is a Control created on the test thread, so calls from other threads have to be
 * marshalled to it. PumpUntil keeps that thread's message loop running while it waits, for up to
 * 20 seconds.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using Beldavia.Event;
using Beldavia.Threading;
using Xunit;

namespace Beldavia.Tests
{
	public class WorkerTests
	{
		/// <summary>A control on the test's thread whose methods serve as handlers.</summary>
		private class UiHandlers : Control
		{
			public int ThreadId;

			public string Echo(string text)
			{
				ThreadId = Thread.CurrentThread.ManagedThreadId;
				return text + "!";
			}

			public string Shout(string text)
			{
				return text.ToUpper();
			}

			public void OnQuestion(object sender, QuestionArgs e)
			{
				e.ShowMessageBox(null);
			}
		}

		private static void PumpUntil(Func<bool> done)
		{
			DateTime end = DateTime.Now.AddSeconds(20);
			while (!done() && DateTime.Now < end)
			{
				// Without DoEvents, calls marshalled to the test thread would never run and the
				// wait would stall.
				Application.DoEvents();
				Thread.Sleep(10);
			}
			Assert.True(done());
		}

		[Fact]
		public void RunsWorkInTheBackground()
		{
			BackgroundWorker worker = new BackgroundWorker();
			worker.WorkerReportsProgress = true;
			List<int> progress = new List<int>();
			List<string> messages = new List<string>();
			object result = null;
			bool workingAtCompletion = true;
			ManualResetEvent completed = new ManualResetEvent(false);
			worker.DoWork += delegate(object sender, DoWorkEventArgs e)
			{
				worker.ReportProgress(50);
				worker.SendMessage("hello");
				e.Result = 42;
			};
			worker.ProgressChanged += delegate(object sender, ProgressChangedEventArgs e) { progress.Add(e.ProgressPercentage); };
			worker.Message += delegate(object sender, MessageEventArgs e) { messages.Add(e.Message); };
			worker.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs e)
			{
				result = e.Result;
				workingAtCompletion = worker.IsWorking;
				completed.Set();
			};
			worker.RunWorkerAsync();
			Assert.True(completed.WaitOne(10000));
			// The result 42 arrives as a long.
			Assert.Equal(42L, result);
			Assert.False(workingAtCompletion);
			// Completion adds a final 100 after the reported 50.
			Assert.Equal(new[] { 50, 100 }, progress);
			Assert.Equal(new[] { "hello" }, messages);

			// CancelAsync after completion still sets CancellationPending.
			worker.CancelAsync();
			Assert.True(worker.CancellationPending);
		}

		[Fact]
		public void WorkerCompletesAfterAHandledExceptionAndCanRunAgain()
		{
			BackgroundWorker worker = new BackgroundWorker();
			Exception caught = null;
			int runs = 0;
			ManualResetEvent second = new ManualResetEvent(false);
			worker.DoWork += delegate { throw new InvalidOperationException("boom"); };
			worker.ExceptionOccurred += delegate(object sender, ExceptionEventArgs e)
			{
				caught = e.Exception;
				// Marking the exception handled lets the worker still raise RunWorkerCompleted.
				e.Handled = true;
			};
			worker.RunWorkerCompleted += delegate
			{
				// The first completion starts a second run from inside the completion handler, and
				// the second run signals the test, showing the worker can restart.
				if (++runs == 1)
					worker.RunWorkerAsync();
				else
					second.Set();
			};
			worker.RunWorkerAsync();
			Assert.True(second.WaitOne(10000));
			Assert.IsType<InvalidOperationException>(caught);
		}

		/// <summary>
		/// NoInlining keeps this method and NestsLocalProgress as separate frames on the call
		/// stack.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void NestedStep(BackgroundWorker worker)
		{
			worker.SetLocalProgressMax(4);
			worker.SetLocalProgress(2);
		}

		[Fact]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void NestsLocalProgress()
		{
			BackgroundWorker worker = new BackgroundWorker();
			worker.SetLocalProgressMax(10);
			worker.SetLocalProgress(5);
			// 5 of 10 is 50 percent.
			Assert.Equal(50, worker.Progress);
			NestedStep(worker);
			// The nested step covers the next outer unit, 10 percent, and 2 of 4 inside it adds
			// half of that: 50 + 5 = 55.
			Assert.Equal(55, worker.Progress);

			int polled = -1;
			// Progress read from another thread gives the same 55.
			Thread poller = new Thread(delegate() { polled = worker.GetProgress(); });
			poller.Start();
			poller.Join();
			Assert.Equal(55, polled);
			Assert.Equal(55, worker.GetProgress());
		}

		[Fact]
		public void AsksTheUserFromTheWorker()
		{
			using (UiHandlers ui = new UiHandlers())
			using (DialogPresser presser = new DialogPresser("No"))
			{
				ui.CreateControl();
				BackgroundWorker worker = new BackgroundWorker();
				QuestionAnswer answer = QuestionAnswer.None;
				bool done = false;
				worker.Question += ui.OnQuestion;
				// Ask runs on the worker thread. The Question handler shows a message box, and
				// DialogPresser answers it with No.
				worker.DoWork += delegate { answer = worker.Ask("Overwrite?", QuestionAnswer.YesNo); };
				worker.RunWorkerCompleted += delegate { done = true; };
				worker.RunWorkerAsync();
				PumpUntil(() => done);
				Assert.Equal(QuestionAnswer.No, answer);
			}
		}

		[Fact]
		public void InvokeDelegateRunsControlHandlersOnTheirThread()
		{
			using (UiHandlers ui = new UiHandlers())
			{
				ui.CreateControl();
				Func<string, string> handlers = ui.Echo;
				handlers += ui.Shout;
				object result = null;
				// The result is the last handler's return value, HI, while Echo records which
				// thread ran it.
				Thread worker = new Thread(delegate() { result = DelegateUtil.InvokeDelegate(handlers, "hi"); });
				worker.Start();
				PumpUntil(() => !worker.IsAlive);
				// Echo ran on the test thread that created the control, not on the worker thread.
				Assert.Equal(Thread.CurrentThread.ManagedThreadId, ui.ThreadId);
				Assert.Equal("HI", result);
			}
		}

		[Fact]
		public void InvokeStaticTellsOverloadsApart()
		{
			// The number of arguments selects the two-string or the three-string Concat overload.
			Assert.Equal("ab", DelegateUtil.InvokeStatic<string>("Concat", "a", "b"));
			Assert.Equal("abc", DelegateUtil.InvokeStatic<string>("Concat", "a", "b", "c"));
		}

		[Fact]
		public void PriorityIsSetBetweenRuns()
		{
			BackgroundWorker worker = new BackgroundWorker();
			AutoResetEvent completed = new AutoResetEvent(false);
			worker.DoWork += delegate { };
			worker.RunWorkerCompleted += delegate { completed.Set(); };
			worker.RunWorkerAsync();
			Assert.True(completed.WaitOne(10000));
			// Priority is changed only after the first run has completed.
			worker.Priority = ThreadPriority.BelowNormal;
			worker.RunWorkerAsync();
			Assert.True(completed.WaitOne(10000));
			Assert.Equal(ThreadPriority.BelowNormal, worker.Priority);
		}
	}
}
