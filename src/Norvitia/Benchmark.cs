using System;
using System.Diagnostics;
using UnityEngine;

namespace Norvitia 
{
	///<summary>
	/// Do the following to use this class:
	/// using (new Benchmark("other parameters")) {
	///    // Insert performance testing code.
	/// }
	///</summary>
	public class Benchmark : IDisposable 
	{
        readonly string benchmarkName;
        readonly Stopwatch timer = new Stopwatch();

		public Benchmark(string benchmarkName) 
		{
            this.benchmarkName =  benchmarkName;
            // Timing covers everything from construction until Dispose.
            timer.Start();
		}

		public void Dispose() 
		{
            timer.Stop();
            // Logs the elapsed TimeSpan each time Dispose is called.
            UnityEngine.Debug.Log (benchmarkName + " " + timer.Elapsed);
		}
	}
}
