/*
 * Moves an object from one point to another over time as a Processable, keeping its z, and can
 * fade a sprite in during the first half of the move.
 */
using System;
using UnityEngine;

namespace proc
{
	public class PointLerp : Processable
	{
		private enum AnimState
		{
			None,
			Process,
			Finished,
		}
		
		public PointLerp(GameObject obj, Vector2 from, Vector2 to, float time, bool fast)
		{
			mObject = obj;
			mFrom = from;
			mTo = to;
			// Time is the duration at fast speed; without fast the move takes twice as long, e.g.
			// time 0.5 gives speed 1 and a one-second move.
			mSpeed = 1.0f / time;
			if (!fast)
				mSpeed *= 0.5f;
			mProgress = 0;
			mAnimState = AnimState.Process;
			updatePosition();
		}
		
		private void updatePosition()
		{
			Vector2 pos = Vector2.LerpUnclamped(From, To, Progress);
			mObject.transform.position = new Vector3(pos.x, pos.y, mObject.transform.position.z);
		}
		
		private void updateAlpha()
		{
			SpriteRenderer appear = AppearAlpha;
			if (appear != null)
			{
				// Alpha reaches 1 at half progress. The sprite is then released, so later updates
				// leave it alone.
				float progress = Progress * 2;
				if (progress >= 1)
				{
					AppearAlpha = null;
					progress = 1;
				}
				appear.color = new Color(appear.color.r, appear.color.g, appear.color.b, progress);
			}
		}
		
		/// <summary>
		/// Does nothing unless running. Progress is clamped to 1 on the step that ends the move.
		/// </summary>
		public void update(float dt)
		{
			switch (mAnimState)
			{
				case AnimState.Process:
					mProgress += dt * mSpeed;
					if (mProgress >= 1)
					{
						mProgress = 1;
						mAnimState = AnimState.Finished;
					}
					updatePosition();
					updateAlpha();
				    break;
			}
		}
		
		public void instant()
		{
			if (!Finished)
			{
				mProgress = 1;
				mAnimState = AnimState.Finished;
				updatePosition();
				updateAlpha();
			}
		}
		
		public GameObject Object { get { return mObject; } }
		public float Progress { get { return mProgress; } }
		public Vector2 From { get { return mFrom; } }
		public Vector2 To { get { return mTo; } }
		public float Speed { get { return mSpeed; } }
		public bool Finished { get { return mAnimState == AnimState.Finished; } }
		/// <summary>
		/// Setting it while the move runs applies the fade for the current progress at once.
		/// </summary>
		public SpriteRenderer AppearAlpha
		{
			get { return mAppearAlpha; }
			set
			{
				mAppearAlpha = value;
				if (mAnimState == AnimState.Process)
				{
					updateAlpha();
				}
			}
		}
		
		private GameObject mObject;
		private float mProgress;
		private Vector2 mFrom;
		private Vector2 mTo;
		private float mSpeed;
		private AnimState mAnimState;
		private SpriteRenderer mAppearAlpha = null;
	}
}
