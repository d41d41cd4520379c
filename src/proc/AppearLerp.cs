/*
 * Fades a UI object and its children in or out while scaling it, as a Processable that update
 * advances or instant completes. On fade-out the object is destroyed or deactivated at the end.
 */
using System;
using UnityEngine.UI;
using UnityEngine;

namespace proc
{
	public class AppearLerp : Processable
	{
		public AppearLerp(GameObject obj, bool appear, bool allowDestroy)
		{
			mObject = obj;
			mAppear = appear;
			mProgress = 0;
			mFinished = false;
			mAllowDestroy = allowDestroy;
			mObject.SetActive(true);
			updateObject();
		}
		
		/// <summary>
		/// Sets alpha on the Image, or on the Text when there is no Image, then recurses into every
		/// child.
		/// </summary>
		private void setAlpha(GameObject gameObject, float alpha)
		{
			Image image = gameObject.GetComponent<Image>();
			if (image != null)
			{
				image.color = new Color(image.color.r, image.color.g, image.color.b, alpha);
			}
			else
			{
				Text text = gameObject.GetComponent<Text>();
				if (text != null)
				{
					text.color = new Color(text.color.r, text.color.g, text.color.b, alpha);
				}
			}
			for (int i=0;i<gameObject.transform.childCount;i++)
			{
				GameObject childObject = gameObject.transform.GetChild(i).gameObject;
				setAlpha(childObject, alpha);
			}
		}
		
		private void updateObject()
		{
			// Scale runs from GlobalScale - 0.25 at alpha 0 to GlobalScale at alpha 1; e.g. alpha
			// 0.5 with GlobalScale 1 gives 0.875.
			float alpha = mAppear ? mProgress : (1.0f - mProgress);
			setAlpha(mObject, alpha);
			float scale = UIWindow.GlobalScale - 0.25f + alpha * 0.25f;
			mObject.transform.localScale = new Vector3(scale, scale, 1);
		}
		
		void Processable.update(float dt)
		{
			// At speed 6 the fade takes about 1/6 s. The 0.2 cap means at least five updates, even
			// after a long frame.
			float moveStep = dt * mSpeed;
			if (moveStep > 0.2f)
				moveStep = 0.2f;
			mProgress += moveStep;
			if (mProgress >= 1)
			{
				mProgress = 1;
				mFinished = true;
				onFinish();
			}
			// onFinish may have destroyed the object and cleared the field.
			if (mObject != null)
			{
				updateObject();
			}
		}
		
		void Processable.instant()
		{
			mProgress = 1;
			mFinished = true;
			onFinish();
			if (mObject != null)
			{
				updateObject();
			}
		}
		
		private void onFinish()
		{
			if (!mAppear)
			{
				if (mAllowDestroy)
				{
					UnityEngine.Object.Destroy(mObject);
					mObject = null;
				}
				else
				{
					mObject.SetActive(false);
				}
			}
		}
		
		public GameObject Object { get { return mObject; } }
		public float Progress { get { return mProgress; } }
		public bool Finished { get { return mFinished; } }
		
		private bool mAppear;
		
		private GameObject mObject;
		private float mProgress;
		
		private bool mAllowDestroy;
		
		private bool mFinished;
		
		private float mSpeed = 6;
	}
}
