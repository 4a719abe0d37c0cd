using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Belravel.Live.Client;
using Xunit;

// The native stand-in keeps process-wide state, as the native client did: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Belravel.Live.Client.Tests
{
	/// <summary>
	/// Runs stubs/livetarget on a tree that the test writes, and writes lines to its input.
	/// </summary>
	public sealed class LiveTarget : IDisposable
	{
		private readonly Process m_process;
		private readonly List<string> m_output = new List<string> ();
		private readonly string m_treeFile = Path.GetTempFileName ();

		public LiveTarget (params string[] tree)
		{
			File.WriteAllLines (m_treeFile, tree);
			m_process = Process.Start (new ProcessStartInfo (Path.Combine (Root, "stubs", "livetarget"), "0 " + m_treeFile)
			{
				UseShellExecute = false,
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
			});
			Port = int.Parse (m_process.StandardOutput.ReadLine ().Split (' ')[1]);
			new Thread (() =>
			{
				string line;
				while ((line = m_process.StandardOutput.ReadLine ()) != null)
				{
					lock (m_output) m_output.Add (line);
				}
			}) { IsBackground = true }.Start ();
		}

		/// <summary>The checkout's top folder.</summary>
		public static string Root
		{
			get
			{
				string directory = AppDomain.CurrentDomain.BaseDirectory;
				while (!File.Exists (Path.Combine (directory, "stubs", "livetarget")))
				{
					directory = Path.GetDirectoryName (directory);
				}
				return directory;
			}
		}

		public int Port { get; }

		public ILiveConnection Connect ()
		{
			ILiveConnection connection = LiveClient.CreateConnection ();
			connection.Connect ("127.0.0.1", Port, "test client");
			return connection;
		}

		public void Send (string line)
		{
			m_process.StandardInput.WriteLine (line);
			m_process.StandardInput.Flush ();
		}

		/// <summary>Waits until livetarget has printed a line holding text.</summary>
		public bool Printed (string text)
		{
			return Wait (() => { lock (m_output) return m_output.Exists (line => line.Contains (text)); });
		}

		/// <summary>Calls Update on the connections until the condition holds, for five seconds at most.</summary>
		public static bool UpdateUntil (Func<bool> condition, params ILiveConnection[] connections)
		{
			return Wait (() =>
			{
				foreach (ILiveConnection connection in connections) connection.Update ();
				return condition ();
			});
		}

		private static bool Wait (Func<bool> condition)
		{
			Stopwatch watch = Stopwatch.StartNew ();
			while (!condition ())
			{
				if (watch.ElapsedMilliseconds > 5000) return false;
				Thread.Sleep (10);
			}
			return true;
		}

		public void Dispose ()
		{
			if (!m_process.HasExited) m_process.Kill ();
			m_process.WaitForExit ();
			File.Delete (m_treeFile);
		}
	}
}
