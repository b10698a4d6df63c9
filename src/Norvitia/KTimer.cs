/*
 * Measures elapsed time, either counting up without limit or through timed phases. Update, called
 * each frame, adds Time.deltaTime only while the state is Active and the game isn't globally
 * paused. It advances a phase once that phase's length is reached and finishes after the last.
 * Percentages and clock strings read the current phase's elapsed time.
 */
using UnityEngine;

namespace Norvitia
{
	public class KTimer {
	
		const int MAX_PHASES = 50;
		
		public enum State
		{
			Inactive,
			Active,
			Finished,
			Paused
		}
	
		public State state { get; private set; }
		public int currentPhase { get; private set; }
		
		private float[] phases;
		private bool[] firstTimeInPhases;
		private int totalPhases;
		private float elapsedTime;
		
		public void Start(params float[] seconds)
		{
			// Null, empty or a single zero length is refused with a log and leaves the timer as it
			// was; use Start() to count up. At most MAX_PHASES lengths fit in the arrays.
			if (seconds != null && seconds.Length > 0 && (seconds.Length != 1 || seconds[0] != 0))
			{
				phases = new float[MAX_PHASES];
				firstTimeInPhases = new bool[MAX_PHASES];
		
				totalPhases = 0;
				for (int i=0; i<seconds.Length; i++)
				{
					AddPhase(seconds[i]);
				}
				
				state = State.Active;
				currentPhase = 0;
				
				elapsedTime = 0;
				
				ResetFirstTimeInPhases();
			}
			else
			{
				Globals.Log("Must use Start() if counting upwards");
			}
		}
		
		public void SetSeconds(int seconds)
		{
			elapsedTime = seconds;
		}

		public void Start()
		{
			elapsedTime = 0;
			phases = null;
			state = State.Active;
		}
		
		public void StartFrom(int fromSeconds)
		{
			elapsedTime = fromSeconds;
			phases = null;
			state = State.Active;
		}

		public void End()
		{
			currentPhase = totalPhases;
			state = State.Inactive;
		}
		
		public void Pause()
		{
			if (state == State.Active)
			{
				state = State.Paused;
			}
		}
		
		public void UnPause()
		{
			if (state == State.Paused)
			{
				state = State.Active;
			}
		}
		
		void AddPhase (float theLength)
		{
			phases[totalPhases] = theLength;
			firstTimeInPhases[totalPhases]  = false;
			totalPhases ++;
		}
		
		
		void ResetFirstTimeInPhases()
		{
			if (firstTimeInPhases != null)
			{
				firstTimeInPhases = new bool[MAX_PHASES];
			}
		}
		
		/// <summary>
		/// Returns true on the first call for a phase since the last phased Start and false after
		/// that, so one-off work can run when a phase begins.
		/// </summary>
		public bool IsFirstTimeInPhase( int thePhase)
		{
			if (thePhase > totalPhases)
			{
				return false;
			}
			
			if (!firstTimeInPhases[thePhase])
			{
				firstTimeInPhases[thePhase] = true;
				return true;
			}
			return false;
		}
		
		public float GetCurrentPhaseLength ()
		{
			if (phases == null)
			{
				return 0;
			}
			return phases[currentPhase];
		}
		
		
		public float GetPercentage ()
		{
			// A zero-length phase gives infinity or NaN and reports 1. Example: 1.5 s into a 3 s
			// phase gives 0.5.
			float f = elapsedTime / phases[currentPhase];
			if (float.IsInfinity(f) || float.IsNaN(f))
			{
				f = 1;
			}
			return f;
		}
		
		public float GetPercentageInv()
		{
			float f =  1f - GetPercentage();
			if (float.IsInfinity(f) || float.IsNaN(f))
			{
				f = 0;
			}
			return f;
		}
		
		void NextPhase ()
		{
			currentPhase ++;
			elapsedTime = 0;
			
			if (totalPhases <= currentPhase)
			{
				state = State.Finished;
			}
		}
		
		public void Update ()
		{
			if (state == State.Active && !Globals.gamePaused)
			{
				if (phases != null)
				{
					elapsedTime += Time.deltaTime;
					// Elapsed time resets to zero on a phase change, so overshoot is dropped: 0.98
					// s plus a 0.05 s frame in a 1 s phase starts the next phase at 0.
					if (elapsedTime >= phases[currentPhase])
					{
						NextPhase();
					}
				}
				else
				{
					elapsedTime += Time.deltaTime;
				}
			}
		}
		
		public string GetClockString(bool reverse = false, bool includeMilliseconds = false, bool includeHours = false, bool padMinutes = true, bool roundUp = false)
		{
			// A round-up counts a part second as a whole one, carried on: 59.5 s shows "01:00".
			float e = roundUp ? Mathf.Ceil(elapsedTime) : elapsedTime;
			
			int h = (int)(e / 3600f);
			// Without hours, minutes run on past 59: 3725 s shows "62:05", or "1:02:05" with
			// hours. The empty format leaves minutes unpadded, so 125 s shows "2:05".
			int m = includeHours ? (int)(e / 60f) % 60 : (int)(e / 60f);
			int s = (int)(e % 60f);
			
			string hString = string.Empty;
			string mPadding = string.Empty;
			if (padMinutes)
			{
				mPadding = "00";
			}
			
			if (includeHours)
			{
				hString = h + ":";
			}
			
			if (!includeMilliseconds)
			{
				return hString + m.ToString(mPadding) + ":" + s.ToString("00");
			}
			else
			{
				// The fraction is truncated to whole milliseconds: 65.25 s gives "01:05:250".
				float millis = e - (int)e;
				millis *= 1000;
				return hString + m.ToString(mPadding) + ":" + s.ToString("00") + ":" + ((int)millis).ToString("000");
			}
		}
		
		public int GetClockSeconds()
		{
			return (int)elapsedTime;
		}
	}
}
