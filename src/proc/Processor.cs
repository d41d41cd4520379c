/*
 * Runs a list of Processables each frame and drops each one once it reports Finished. Callers can
 * also pause them all, cancel one, finish one at once or look one up by its GameObject.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace proc
{
	internal class Processor
	{
		public Processor()
		{
		}
		
		/// <summary>
		/// Removes an existing processable of the same type on the same object without finishing
		/// it, so the new one replaces it. The break leaves the loop right after the list changes.
		/// </summary>
		public void add(Processable processable)
		{
			if (processable.Object != null)
			{
				foreach (Processable p in mProcessables)
				{
					if (p.GetType() == processable.GetType() && p.Object == processable.Object)
					{
						mProcessables.Remove(p);
						break;
					}
				}
			}
			mProcessables.Add(processable);
		}
		
		public void update(float dt)
		{
			if (mPaused)
				return;
			// Walks backwards so that RemoveAt does not skip the next entry.
			for (int i=mProcessables.Count-1;i>=0;i--)
			{
				Processable processable = mProcessables[i];
				processable.update(dt);
				if (processable.Finished)
				{
					mProcessables.RemoveAt(i);
				}
			}
		}
		
		public void cancel(Processable processable)
		{
			mProcessables.Remove(processable);
		}
		
		public void instant(Processable processable)
		{
			// Only a processable still in the list is completed, so a finished or cancelled one is
			// not run twice.
			if (mProcessables.Remove(processable))
			{
				processable.instant();
			}
		}
		
		/// <summary>
		/// Checks only the first processable found for the object; returns true when none is
		/// queued.
		/// </summary>
		public bool isFinished(GameObject obj)
		{
			foreach (Processable p in mProcessables)
			{
				if (p.Object == obj)
				{
				    return p.Finished;
				}
			}
			return true;
		}
		
		public Processable getProcessable(GameObject gameObject)
		{
			foreach (Processable p in mProcessables)
			{
				if (p.Object == gameObject)
				{
					return p;
				}
			}
			return null;
		}
		
		public List<Processable> Processables { get { return mProcessables; } }
		public bool Paused { get { return mPaused; } set { mPaused = value; } }
		public bool Busy { get { return mProcessables.Count > 0; } }
		
		private bool mPaused;
		
		private List<Processable> mProcessables = new List<Processable>();
	}
}
